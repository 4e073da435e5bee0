/*
 * Defines asynchronous, cancellable loading of M3UEntry lists from a local file, a URL or an open
 * stream, and fetching MagUserInfo from a URL.
 */
using belreren.M3U.Models;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U;

public interface IM3UFile
{
    Task<List<M3UEntry>> LoadFromFileAsync(string file, CancellationToken ct);
    /// <summary>
    /// The userAgent string accompanies the URL, unlike file or stream loading.
    /// </summary>
    Task<List<M3UEntry>> LoadFromUrlAsync(string url, string userAgent, CancellationToken ct);
    Task<List<M3UEntry>> LoadFromStreamAsync(Stream stream, CancellationToken ct);
    Task<MagUserInfo> GetUserInfoAsync(string url, string userAgent, CancellationToken ct);
}
