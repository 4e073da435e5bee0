/*
 * Starts a portal server from a shared data file once per test class, then opens three kinds of
 * account through ServiceLocator: Xtream with user name and password, MAC portal, and an M3U
 * playlist read from a URL or a local file. Tests that use ServiceLocator.GetXtreamClient or
 * GetMagClient call OpenAccountAsync first and then use the client it prepared. Playback is
 * checked by fetching the built URL over HTTP and comparing the body text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using belreren.Classes;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using PortalStub;
using Xunit;

namespace belreren.Tests
{
    /// <summary>
    /// IClassFixture creates one server for the whole test class. It is started with port 0, and
    /// tests build every address from Server.BaseUrl instead of a fixed port.
    /// </summary>
    public sealed class PortalFixture : IDisposable
    {
        /// <summary>
        /// The data file is expected beside the test binaries, and the offline check in the
        /// short-EPG test reuses it.
        /// </summary>
        public static readonly string DataPath = Path.Combine(AppContext.BaseDirectory, "portal-data.json");

        public PortalServer Server { get; } = PortalServer.Start(0, DataPath);

        public void Dispose() => Server.Stop();
    }

    public class PortalTests : IClassFixture<PortalFixture>
    {
        /// <summary>
        /// One static HttpClient serves every Fetch call.
        /// </summary>
        private static readonly HttpClient http = new();
        private readonly PortalServer server;

        public PortalTests(PortalFixture fixture) => server = fixture.Server;

        /// <summary>
        /// The default password is the one the portal accepts. The refusal test passes a different
        /// one.
        /// </summary>
        private Account Xtream(string password = "alice-pass") => new() { Address = server.BaseUrl, Username = "alice", Password = password };

        /// <summary>
        /// The default MAC is one the portal accepts, and the default path is /stalker_portal/c/.
        /// One test passes /c/ instead, so both path forms are used.
        /// </summary>
        private Account Mac(string mac = "00:1A:79:00:00:01", string path = "/stalker_portal/c/") => new() { Address = server.BaseUrl + path, Mac = mac, SerialNumber = "SN1", StbModel = "MAG250" };

        /// <summary>
        /// The cast assumes every entry is an M3UEntry. Category results are cast to their own
        /// types in the tests instead.
        /// </summary>
        private static List<M3UEntry> Rows(PlaylistData data) => data.Entry.Cast<M3UEntry>().ToList();

        private static async Task<string> Fetch(string url) => await http.GetStringAsync(url);

        [Fact]
        public async Task XtreamAccountOpensWithItsInfoAndCategories()
        {
            var data = await ServiceLocator.OpenAccountAsync(Xtream(), default);
            Assert.Equal(PortalType.UserPass, data.EntryType);
            Assert.Equal(("Active", "1893456000", "2"), (data.AccountInfo.status, data.AccountInfo.exp_date, data.AccountInfo.max_connections));
            // After an Xtream account opens, Entry holds the live categories rather than channels.
            Assert.Equal(["News", "Sports"], data.Entry.Cast<XtreamCategory>().Select(c => c.category_name));
            Assert.Equal("10", ((XtreamCategory)data.VodCategories[0]).category_id);
            Assert.Equal(2, data.SeriesCategories.Count);
        }

        [Fact]
        public async Task XtreamRowsPlayAtTheUrlsBuiltForThem()
        {
            await ServiceLocator.OpenAccountAsync(Xtream(), default);
            var client = ServiceLocator.GetXtreamClient();
            // Live rows are fetched per category id. A live row passes "null" as the last argument
            // to GetStreamUrl, while movie and episode rows pass their Id.
            var live = Rows(await client.GetLivePlaylistAsync("1", default))[0];
            Assert.Equal("stand-in stream 101", await Fetch(client.GetStreamUrl(live.Url, live.UrlType, live.StreamType, "null")));

            var movies = Rows(await client.GetXtreamPlaylistAsync("10", default));
            Assert.Equal(["Harbour Chase", "Night Convoy"], movies.Select(m => m.Title));
            // The movie URL ends with the account credentials followed by the stream id and
            // container extension, here 502.mkv.
            Assert.EndsWith("/movie/alice/alice-pass/502.mkv", client.GetStreamUrl(movies[1].Url, UrlTypeEnum.Vod, movies[1].StreamType, movies[1].Id));

            // Level 1 of category 20 gives a single series row with no URL. Its Id is then passed
            // at level 2 to get the episodes.
            var series = Rows(await client.LoadCategoryPlaylistAsync("20", 1, default)).Single();
            Assert.True(string.IsNullOrEmpty(series.Url));
            var episodes = Rows(await client.LoadCategoryPlaylistAsync(series.Id, 2, default));
            // Episodes are numbered from 1, in order.
            Assert.Equal([1, 2, 3], episodes.Select(e => e.Index));
            Assert.Equal("stand-in stream 7021", await Fetch(client.GetStreamUrl(episodes[2].Url, UrlTypeEnum.Series, episodes[2].StreamType, episodes[2].Id)));
        }

        [Fact]
        public async Task XtreamShortEpgOfALiveRowStartsWithTheCurrentProgramme()
        {
            await ServiceLocator.OpenAccountAsync(Xtream(), default);
            var live = Rows(await ServiceLocator.GetXtreamClient().GetLivePlaylistAsync("1", default))[0];
            // GetShortEpgAsync takes the live row's Url, not its Id.
            var epg = (await ServiceLocator.GetXtreamClient().GetShortEpgAsync(live.Url, default)).epg_listings;
            Assert.Equal(3, epg.Count);
            // Programme titles arrive as Base64-encoded UTF-8 and are decoded before comparing.
            Assert.Equal("Morning Report", Encoding.UTF8.GetString(Convert.FromBase64String(epg[0].title)));
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The first listing must span the current time.
            Assert.InRange(now, epg[0].start_timestamp, epg[0].stop_timestamp);

            // A second server is started and stopped at once, so its BaseUrl points at a closed
            // port. An unreachable portal must make GetShortEpgAsync return null rather than
            // throw.
            var stopped = PortalServer.Start(0, PortalFixture.DataPath);
            stopped.Stop();
            var offline = new belreren.M3U.Xtream.XtreamClient();
            offline.Open(stopped.BaseUrl, "alice", "alice-pass", null);
            Assert.Null(await offline.GetShortEpgAsync(live.Url, default));
        }

        [Fact]
        public async Task WrongPasswordOrUnknownMacIsRefused()
        {
            // Bad Xtream credentials raise UnauthorizedAccessException, while an unknown MAC
            // raises InvalidOperationException whose message names the MAC.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => ServiceLocator.OpenAccountAsync(Xtream("nope"), default));
            var e = await Assert.ThrowsAsync<InvalidOperationException>(() => ServiceLocator.OpenAccountAsync(Mac("00:1A:79:00:00:99"), default));
            Assert.Contains("00:1A:79:00:00:99", e.Message);
        }

        [Fact]
        public async Task MacAccountOpensWithItsInfoGenresAndCategories()
        {
            var data = await ServiceLocator.OpenAccountAsync(Mac(), default);
            Assert.Equal(PortalType.Mac, data.EntryType);
            Assert.Equal("1893456000", data.AccountInfo.exp_date);
            // For MAC accounts Entry holds MagGenre items, and the VOD and series categories are
            // MagCategory items in portal order.
            Assert.Equal(["News", "Sports"], data.Entry.Cast<MagGenre>().Select(g => g.title));
            Assert.Equal("Drama", ((MagCategory)data.VodCategories[1]).title);
            Assert.Equal("21", ((MagCategory)data.SeriesCategories[1]).id);
        }

        [Fact]
        public async Task MacMoviesAndEpisodesPlayThroughCreateLink()
        {
            // This test uses a second MAC on the short /c/ path.
            await ServiceLocator.OpenAccountAsync(Mac("00:1A:79:00:00:02", "/c/"), default);
            var client = ServiceLocator.GetMagClient();
            var movie = Rows(await client.GetMagPlaylistAsync("11", default)).Single();
            // For a movie, "null" goes in the third argument and the movie Id in the fourth. The
            // returned Link is fetched directly.
            var link = await client.GetPlayEntryAsync(UrlTypeEnum.Vod, movie.Url, "null", movie.Id, default);
            Assert.Equal("stand-in stream 503", await Fetch(link.Link));

            // Series go three levels deep. Category 20 gives one series, whose StreamType, Title
            // and Id give two seasons, and the first season gives its episodes.
            var series = Rows(await client.LoadCategoryPlaylistAsync(null, "Comedy", "20", 1, default)).Single();
            var seasons = Rows(await client.LoadCategoryPlaylistAsync(series.StreamType, series.Title, series.Id, 2, default));
            Assert.Equal(2, seasons.Count);
            var episodes = Rows(await client.LoadCategoryPlaylistAsync(seasons[0].StreamType, seasons[0].Title, seasons[0].Id, 3, default));
            Assert.Equal(["Office Hours S01E01", "Office Hours S01E02"], episodes.Select(e => e.Title));
            // An episode passes its Id as both the third and the fourth argument.
            link = await client.GetPlayEntryAsync(UrlTypeEnum.Series, episodes[1].Url, episodes[1].Id, episodes[1].Id, default);
            Assert.Equal("stand-in stream 7012", await Fetch(link.Link));
        }

        [Fact]
        public async Task MacLiveLinkComesWithEpgAndAfterALapsedTokenOnlyOnceRefreshed()
        {
            await ServiceLocator.OpenAccountAsync(Mac(), default);
            var client = ServiceLocator.GetMagClient();
            // Picks the one channel flagged UseHttpTmpLink == 1, whose link is requested from the
            // portal.
            var channel = Rows(await client.GetLivePlaylistAsync("1", default)).Single(c => c.UseHttpTmpLink == 1);
            server.ExpireTokens();
            // Once the server has dropped its tokens, both the link request and the EPG request
            // return null instead of throwing.
            Assert.Null(await client.GetPlayEntryAsync(UrlTypeEnum.Live, channel.Url, "null", channel.Id, default));
            Assert.Null(await client.GetEpgAsync(channel.Id, default));

            // An explicit token refresh makes the same calls succeed again.
            await client.RefreshTokenAsync(default);
            var play = await client.GetPlayEntryAsync(UrlTypeEnum.Live, channel.Url, "null", channel.Id, default);
            Assert.Equal("stand-in stream 102", await Fetch(play.Link));
            // The play entry carries EPG, and the first listing that has not yet ended is expected
            // to be Local Desk.
            Assert.Equal("Local Desk", play.EpgFirstOrDefault(e => e.stop_timestamp > DateTimeOffset.UtcNow.ToUnixTimeSeconds()).name);
            Assert.Equal(2, (await client.GetEpgAsync("201", default)).Count);

            // After a second expiry, ReloadAsync on the data service alone must be enough for the
            // link request to succeed again, with no explicit refresh.
            server.ExpireTokens();
            await ServiceLocator.GetDataService().ReloadAsync(default);
            Assert.NotNull(await client.GetPlayEntryAsync(UrlTypeEnum.Live, channel.Url, "null", channel.Id, default));
        }

        [Fact]
        public async Task PlaylistAccountReadsTitlesLogosAndIdsFromUrlOrFile()
        {
            // An Address pointing at an .m3u URL, with no user name or MAC, opens as a Playlist
            // account.
            var data = await ServiceLocator.OpenAccountAsync(new Account { Address = server.BaseUrl + "/playlist.m3u" }, default);
            Assert.Equal(PortalType.Playlist, data.EntryType);
            var first = Rows(data)[0];
            // The first row gets index 1, its title, id 101 and the Live type, and its Url is
            // fetched to confirm it plays.
            Assert.Equal((1, "World News", "101", UrlTypeEnum.Live), (first.Index, first.Title, first.Id, first.UrlType));
            Assert.Equal("stand-in stream 101", await Fetch(first.Url));

            var file = Path.Combine(TestHome.NewFolder(), "list.m3u");
            // The file mixes hard cases: a quoted group-title and a display title that both
            // contain commas, an #EXTVLCOPT line between #EXTINF and its URL, a blank line, and a
            // bare URL with no #EXTINF before it.
            File.WriteAllText(file, "#EXTM3U\n#EXTINF:-1 tvg-logo=\"http://l/a.png\" group-title=\"A, B\",Title, with comma\n#EXTVLCOPT:x=1\nhttp://h/1.ts\n\nhttp://h/two.ts\n");
            var rows = Rows(await ServiceLocator.OpenAccountAsync(new Account { Address = file }, default));
            // The title keeps its own comma, and the option line does not take the URL's place.
            Assert.Equal(("Title, with comma", "http://l/a.png", "http://h/1.ts"), (rows[0].Title, rows[0].LogoUrl, rows[0].Url));
            // The bare URL still becomes row 2, titled from its last path segment, with no logo.
            Assert.Equal((2, "two.ts", null), (rows[1].Index, rows[1].Title, rows[1].LogoUrl));
        }

        [Theory]
        [InlineData("")]
        [InlineData("<html><body>Not found</body></html>\nhttp://h/1.ts")]
        public async Task EmptyOrMalformedPlaylistHasNoEntries(string text)
        {
            // The stream loader returns an empty list for both texts, yet opening the same text as
            // an account file throws InvalidDataException.
            Assert.Empty(await M3UFile.Instance.LoadFromStreamAsync(new MemoryStream(Encoding.UTF8.GetBytes(text)), default));
            var file = Path.Combine(TestHome.NewFolder(), "bad.m3u");
            File.WriteAllText(file, text);
            await Assert.ThrowsAsync<InvalidDataException>(() => ServiceLocator.OpenAccountAsync(new Account { Address = file }, default));
        }

        [Fact]
        public async Task CancelledLoadThrows()
        {
            // The token is cancelled before the load starts, so the request must end in
            // OperationCanceledException.
            using var cancel = new CancellationTokenSource();
            cancel.Cancel();
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => M3UFile.Instance.LoadFromUrlAsync(server.BaseUrl + "/playlist.m3u", null, cancel.Token));
        }

        [Fact]
        public async Task UserInfoComesFromTheAccountInAStreamUrl()
        {
            // User info is read for the account named in the user and password segments of a
            // /movie/ stream URL. The portal reports that account as Expired.
            var info = await ServiceLocator.GetPortalClient().GetUserInfoAsync($"{server.BaseUrl}/movie/bob/bob-pass/501.mp4", null, default);
            Assert.Equal(("Expired", "1577836800"), (info.status, info.exp_date));
            // A URL without account segments and one with a wrong password both give null.
            Assert.Null(await M3UFile.Instance.GetUserInfoAsync(server.BaseUrl + "/play/ch/101.ts", null, default));
            Assert.Null(await M3UFile.Instance.GetUserInfoAsync($"{server.BaseUrl}/live/bob/wrong/101.ts", null, default));
        }
    }
}
