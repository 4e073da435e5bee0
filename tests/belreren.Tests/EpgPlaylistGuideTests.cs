/*
 * Feeds EpgPlaylistGuide.Read files in two formats, M3U and a JSON entry list, and checks how
 * their entries are appended to an existing live list. Each test starts from a one-entry list and
 * passes the index the first new entry should take. The last test checks that a cancelled read
 * leaves the list untouched.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using libmpv.Collections;
using Xunit;

namespace belreren.Tests
{
    public class EpgPlaylistGuideTests
    {
        private readonly string dir = TestHome.NewFolder();

        /// <summary>
        /// The list holds one entry with index 1, so appended entries are expected to number from 2
        /// on.
        /// </summary>
        private static ManualObservableCollection<M3UEntry> LiveList() =>
            new(new[] { new M3UEntry(1, "Old", "http://127.0.0.1/old.ts", null, 0, null, null, null, 0, UrlTypeEnum.Live) });

        [Fact]
        public async Task DroppedM3uContinuesTheLiveListNumbering()
        {
            var path = Path.Combine(dir, "dropped.m3u");
            File.WriteAllText(path, "#EXTM3U\n#EXTINF:-1 tvg-id=\"one\",One\nhttp://127.0.0.1/1.ts\n#EXTINF:-1,Two\nhttp://127.0.0.1/2.ts\n");
            var items = LiveList();

            // items.Count + 1 is 2 here, so One gets index 2 and Two gets index 3.
            await EpgPlaylistGuide.Read(path, items.Count + 1, items, CancellationToken.None);

            Assert.Equal(new[] { "Old", "One", "Two" }, items.Select(e => e.Title));
            Assert.Equal(new[] { 1, 2, 3 }, items.Select(e => e.Index));
            // The tvg-id attribute becomes the entry's Id. Two has no such attribute.
            Assert.Equal("one", items[1].Id);
        }

        [Fact]
        public async Task JsonListIsReadAsEntries()
        {
            var path = Path.Combine(dir, "list.json");
            File.WriteAllText(path, "[{\"index\":40,\"title\":\"Film\",\"url\":\"http://127.0.0.1/f.mp4\",\"logoUrl\":\"http://127.0.0.1/f.png\",\"urlType\":1}]");
            var items = LiveList();

            // The file's own index 40 is not used: the entry takes the start index 5 passed in,
            // and urlType 1 is read as Vod.
            await EpgPlaylistGuide.Read(path, 5, items, CancellationToken.None);

            var film = items.Last();
            Assert.Equal((5, "Film", "http://127.0.0.1/f.mp4", "http://127.0.0.1/f.png", UrlTypeEnum.Vod), (film.Index, film.Title, film.Url, film.LogoUrl, film.UrlType));
        }

        [Fact]
        public async Task CancelledReadLeavesTheListAlone()
        {
            var path = Path.Combine(dir, "dropped.m3u");
            File.WriteAllText(path, "#EXTM3U\n#EXTINF:-1,One\nhttp://127.0.0.1/1.ts\n");
            var items = LiveList();

            // The token is already cancelled before the call, so the read must end in
            // OperationCanceledException with nothing appended.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => EpgPlaylistGuide.Read(path, 2, items, new CancellationToken(true)));

            Assert.Equal("Old", Assert.Single(items).Title);
        }
    }
}
