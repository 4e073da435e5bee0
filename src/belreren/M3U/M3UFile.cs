/*
 * Turns M3U playlist text from a file, a downloaded URL or any stream into M3UEntry rows. Each URL
 * line is paired with the #EXTINF line before it. It also pulls Xtream credentials out of a URL's
 * query or a /live|movie|series path and asks a fresh XtreamClient for that account's user_info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using belreren.M3U.Models;
using belreren.M3U.Xtream;
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U;

/// <summary>
/// Reads #EXTM3U playlists into numbered live rows: the title after the #EXTINF comma, tvg-logo as
/// logo, tvg-id as id. Text that does not start with #EXTM3U gives no rows.
/// </summary>
public class M3UFile : IM3UFile
{
    /// <summary>
    /// The class has no fields, so one shared instance serves every caller.
    /// </summary>
    public static M3UFile Instance { get; } = new();

    public async Task<List<M3UEntry>> LoadFromFileAsync(string file, CancellationToken ct)
    {
        using var stream = File.OpenRead(file);
        return await LoadFromStreamAsync(stream, ct);
    }

    public async Task<List<M3UEntry>> LoadFromUrlAsync(string url, string userAgent, CancellationToken ct)
    {
        // PortalHttp.GetAsync throws on a non-success status, so a failed download throws instead
        // of giving an empty list.
        using var response = await PortalHttp.GetAsync(url, userAgent, ct);
        using var stream = await response.Content.ReadAsStreamAsync(ct);
        return await LoadFromStreamAsync(stream, ct);
    }

    public async Task<List<M3UEntry>> LoadFromStreamAsync(Stream stream, CancellationToken ct)
    {
        var entries = new List<M3UEntry>();
        using var reader = new StreamReader(stream);
        string line, info = null;
        var header = false;
        while ((line = await reader.ReadLineAsync(ct)) != null)
        {
            // Trimming lets indented lines and lines with trailing spaces still match the prefixes
            // below.
            line = line.Trim();
            if (line.Length == 0)
            {
                continue;
            }
            // The first non-blank line must be the header. Otherwise parsing stops, so a file
            // starting with a URL line gives no rows.
            if (!header)
            {
                if (!line.StartsWith("#EXTM3U", StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }
                header = true;
            }
            else if (line.StartsWith("#EXTINF", StringComparison.OrdinalIgnoreCase))
            {
                // Only the latest #EXTINF is kept. Of two in a row, the first never gets a URL and
                // is dropped.
                info = line;
            }
            else if (line[0] != '#')
            {
                var title = info == null ? null : Title(info);
                entries.Add(new M3UEntry(entries.Count + 1, string.IsNullOrEmpty(title) ? Path.GetFileName(line) : title, line,
                    Attribute(info, "tvg-logo"), PortalHttp.LogoSize, Attribute(info, "tvg-id"), null, null, 0, UrlTypeEnum.Live));
                // Cleared so the next URL does not reuse this title, logo and id.
                info = null;
            }
        }
        return entries;
    }

    /// <summary>
    /// The text after the first comma outside quotes.
    /// </summary>
    private static string Title(string info)
    {
        // Commas inside quotes are ignored. #EXTINF:-1 tvg-name="A, B",News gives News.
        var quoted = false;
        for (var i = 0; i < info.Length; i++)
        {
            if (info[i] == '"')
            {
                quoted = !quoted;
            }
            else if (info[i] == ',' && !quoted)
            {
                return info.Substring(i + 1).Trim();
            }
        }
        return null;
    }

    private static string Attribute(string info, string name)
    {
        // A null info, meaning a URL with no #EXTINF, yields -1 and so null. The name match
        // ignores case.
        var start = info?.IndexOf(name + "=\"", StringComparison.OrdinalIgnoreCase) ?? -1;
        if (start == -1)
        {
            return null;
        }
        // Skips the name, the equals sign and the opening quote. For tvg-id="abc", start moves 8
        // past the match, and the value runs to the next quote: abc.
        start += name.Length + 2;
        var end = info.IndexOf('"', start);
        var value = end == -1 ? null : info.Substring(start, end - start);
        // An unclosed quote or an empty value both give null.
        return string.IsNullOrEmpty(value) ? null : value;
    }

    /// <summary>
    /// user_info of the Xtream account a stream URL (/live|movie|series/user/pass/id.ext) or a
    /// get.php / player_api.php URL belongs to; null when the URL names no account or the portal gives none.
    /// </summary>
    public async Task<MagUserInfo> GetUserInfoAsync(string url, string userAgent, CancellationToken ct)
    {
        if (!Uri.TryCreate(url?.Trim(), UriKind.Absolute, out var uri) || !uri.Scheme.StartsWith("http"))
        {
            return null;
        }
        // Query parameters win. The path form is read only when no username parameter is present.
        var query = HttpUtility.ParseQueryString(uri.Query);
        string user = query["username"], pass = query["password"];
        var parts = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        // Exactly four segments are needed: /live/u/p/123.ts gives user u and password p.
        if (user == null && parts.Length == 4 && parts[0] is "live" or "movie" or "series")
        {
            user = parts[1];
            pass = parts[2];
        }
        if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pass))
        {
            return null;
        }
        // A fresh client leaves ServiceLocator's shared XtreamClient on the opened account.
        var client = new XtreamClient();
        // Only scheme, host and port are kept, so the stream path is dropped.
        client.Open(uri.GetLeftPart(UriPartial.Authority), user, pass, userAgent);
        try
        {
            return await client.GetUserInfoAsync(ct);
        }
        catch (Exception e) when (e is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            return null;
        }
    }
}
