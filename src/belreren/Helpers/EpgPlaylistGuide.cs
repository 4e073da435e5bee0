using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U;
using belreren.M3U.Models;
using libmpv.Collections;
using libmpv.Extensions;

namespace belreren.Helpers
{
    /// <summary>
    /// Reads a dropped or opened playlist file (.m3u or a .json list of entries) into the live list.
    /// </summary>
    public static class EpgPlaylistGuide
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Adds the file's entries to items, numbered from row.
        /// </summary>
        public static async Task Read(string path, int row, ManualObservableCollection<M3UEntry> items, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            List<M3UEntry> entries;
            if (path.SafeExtension().FastToUpper() == belreren.M3U.Resources.Strings.Extensions_Json)
            {
                await using var stream = File.OpenRead(path);
                entries = await JsonSerializer.DeserializeAsync<List<M3UEntry>>(stream, JsonOptions, ct);
            }
            else
            {
                entries = await M3UFile.Instance.LoadFromFileAsync(path, ct);
            }
            ct.ThrowIfCancellationRequested();
            if (entries == null)
                return;

            var numbered = new List<M3UEntry>(items);
            foreach (var e in entries)
                numbered.Add(new M3UEntry(row++, e.Title, e.Url, e.LogoUrl, e.LogoSize, e.Id, e.StreamType, e.Description, e.UseHttpTmpLink, e.UrlType));
            items.ReplaceRange(numbered, ct);
        }
    }
}
