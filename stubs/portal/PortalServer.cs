// Stand-in IPTV portal (not a real one): serves, from its own data file, the Xtream player_api.php
// calls and stream paths, the Stalker load.php/portal.php calls, get.php and a plain playlist, on 127.0.0.1 only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace PortalStub
{
    public sealed class PortalServer : IDisposable
    {
        // One item a page, so a list of two or more comes in pages that a client must all read.
        private const int PageSize = 1;
        private readonly HttpListener listener = new();
        private readonly JsonNode data;
        private readonly ConcurrentDictionary<string, string> tokens = new();

        private PortalServer(int port, string dataPath)
        {
            Port = port;
            data = JsonNode.Parse(File.ReadAllText(dataPath));
        }

        public int Port { get; }

        public string BaseUrl => $"http://127.0.0.1:{Port}";

        /// <summary>
        /// Starts serving; port 0 takes a free port.
        /// </summary>
        public static PortalServer Start(int port, string dataPath)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var server = new PortalServer(port, dataPath);
            server.listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.listener.Start();
            _ = server.ListenAsync();
            return server;
        }

        /// <summary>
        /// Forgets every Stalker token, as a portal does when sessions lapse.
        /// </summary>
        public void ExpireTokens() => tokens.Clear();

        public void Stop() => listener.Close();

        public void Dispose() => Stop();

        private async Task ListenAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            (int Status, string Type, string Body) reply;
            try
            {
                reply = Route(context.Request);
            }
            catch (Exception e)
            {
                reply = (500, "text/plain", e.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(reply.Body);
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.Type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }

        private static string S(JsonNode node, string key) => node?[key]?.ToString();

        private IEnumerable<JsonNode> List(string key) => data[key].AsArray();

        private static (int, string, string) Json(object value) => (200, "application/json", JsonSerializer.Serialize(value));

        private static (int, string, string) Status(int status, string text) => (status, "text/plain", text);

        private static IEnumerable<JsonNode> InCategory(IEnumerable<JsonNode> items, string category) =>
            string.IsNullOrEmpty(category) || category == "*" ? items : items.Where(i => S(i, "category") == category);

        private JsonNode Find(string key, string id) => List(key).FirstOrDefault(i => S(i, "id") == id);

        private IEnumerable<JsonNode> Episodes() => List("series").SelectMany(s => s["seasons"].AsArray().SelectMany(e => e.AsArray()));

        /// <summary>
        /// A channel's programmes laid end to end from the start of the current UTC hour.
        /// </summary>
        private static IEnumerable<(string Title, string Descr, long Start, long Stop)> Epg(JsonNode channel)
        {
            // Start and stop times come from the clock, not from the data file. Each entry stores
            // only a title, a description and a length in minutes, so every call lays the same
            // programmes out again from the top of the current hour.
            var start = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 3600 * 3600;
            foreach (var p in channel?["epg"]?.AsArray() ?? [])
            {
                var stop = start + (long)p[2] * 60;
                yield return (S(p, 0), S(p, 1), start, stop);
                start = stop;
            }
        }

        private static string S(JsonNode node, int index) => node[index].ToString();

        private static string Time(long unix, string format) => DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime.ToString(format);

        private (int, string, string) Route(HttpListenerRequest request)
        {
            var q = request.QueryString;
            var host = $"http://{request.Url.Authority}";
            var parts = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            var user = List("users").FirstOrDefault(u => S(u, "username") == (parts.Length == 4 ? parts[1] : q["username"]) && S(u, "password") == (parts.Length == 4 ? parts[2] : q["password"]));
            var id = parts.Length > 0 ? Path.GetFileNameWithoutExtension(parts[^1]) : null;
            switch (request.Url.AbsolutePath)
            {
                case "/player_api.php":
                    return user == null ? Json(new { user_info = new { auth = 0 } }) : Xtream(q, user, host);
                case "/get.php":
                    return user == null ? Status(401, "Unauthorized") : Playlist(host, c => $"{host}/live/{q["username"]}/{q["password"]}/{S(c, "id")}.ts");
                case "/playlist.m3u":
                    return Playlist(host, c => $"{host}/play/ch/{S(c, "id")}.ts");
                case "/portal.php":
                case "/stalker_portal/server/load.php":
                    return Stalker(request, q, host);
            }
            // Stream paths: /live|movie|series/user/pass/id.ext and the Stalker links /play/ch|vod/id.ext.
            var found = parts.Length == 4 && user != null ? parts[0] switch
            {
                "live" => Find("channels", id),
                "movie" => Find("movies", id),
                "series" => Episodes().FirstOrDefault(e => S(e, "id") == id),
                _ => null
            } : parts.Length == 3 && parts[0] == "play" ? (parts[1] == "ch" ? Find("channels", id) : Find("movies", id) ?? Episodes().FirstOrDefault(e => S(e, "id") == id)) : null;
            // Every stream answers with a short text body under a video/mp2t type, never with real
            // transport-stream data. A player that fetches it gets no playable video.
            return found == null ? Status(404, "Not found") : (200, "video/mp2t", $"stand-in stream {S(found, "id")}");
        }

        private (int, string, string) Playlist(string host, Func<JsonNode, string> url)
        {
            var text = new StringBuilder("#EXTM3U\n");
            foreach (var c in List("channels"))
            {
                var group = S(List("live_categories").FirstOrDefault(g => S(g, "id") == S(c, "category")), "name");
                text.Append($"#EXTINF:-1 tvg-id=\"{S(c, "id")}\" tvg-name=\"{S(c, "name")}\" tvg-logo=\"{host}/{S(c, "logo")}\" group-title=\"{group}\",{S(c, "name")}\n{url(c)}\n");
            }
            return (200, "audio/x-mpegurl", text.ToString());
        }

        private (int, string, string) Xtream(System.Collections.Specialized.NameValueCollection q, JsonNode user, string host)
        {
            var categories = new Func<string, object>(key => List(key).Select(c => new { category_id = S(c, "id"), category_name = S(c, "name"), parent_id = 0 }));
            var series = Find("series", q["series_id"]);
            return q["action"] switch
            {
                null => Json(new
                {
                    user_info = new { username = S(user, "username"), password = S(user, "password"), auth = 1, status = S(user, "status"), exp_date = S(user, "exp_date"), is_trial = "0", active_cons = "0", max_connections = S(user, "max_connections") },
                    server_info = new { url = "127.0.0.1", port = Port.ToString(), server_protocol = "http", timestamp_now = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }
                }),
                "get_live_categories" => Json(categories("live_categories")),
                "get_vod_categories" => Json(categories("vod_categories")),
                "get_series_categories" => Json(categories("series_categories")),
                "get_live_streams" => Json(InCategory(List("channels"), q["category_id"]).Select((c, i) => new { num = i + 1, name = S(c, "name"), stream_type = "live", stream_id = int.Parse(S(c, "id")), stream_icon = $"{host}/{S(c, "logo")}", epg_channel_id = S(c, "id"), category_id = S(c, "category") })),
                "get_vod_streams" => Json(InCategory(List("movies"), q["category_id"]).Select((m, i) => new { num = i + 1, name = S(m, "name"), stream_type = "movie", stream_id = int.Parse(S(m, "id")), stream_icon = "", container_extension = S(m, "ext"), category_id = S(m, "category") })),
                "get_series" => Json(InCategory(List("series"), q["category_id"]).Select((s, i) => new { num = i + 1, name = S(s, "name"), series_id = int.Parse(S(s, "id")), cover = "", plot = S(s, "plot"), category_id = S(s, "category") })),
                "get_series_info" => series == null ? Json(Array.Empty<object>()) : Json(new
                {
                    info = new { name = S(series, "name"), plot = S(series, "plot") },
                    episodes = series["seasons"].AsArray().Select((season, n) => (n, season)).ToDictionary(s => (s.n + 1).ToString(), s => s.season.AsArray().Select((e, i) =>
                        new { id = S(e, "id"), episode_num = i + 1, title = S(e, "title"), container_extension = S(e, "ext"), season = s.n + 1, info = new { plot = S(e, "plot") } }))
                }),
                "get_short_epg" => Json(new
                {
                    epg_listings = Epg(Find("channels", q["stream_id"])).Take(int.TryParse(q["limit"], out var limit) ? limit : 4).Select((p, i) => new
                    {
                        id = (i + 1).ToString(), epg_id = q["stream_id"], title = Convert.ToBase64String(Encoding.UTF8.GetBytes(p.Title)), description = Convert.ToBase64String(Encoding.UTF8.GetBytes(p.Descr)),
                        start = Time(p.Start, "yyyy-MM-dd HH:mm:ss"), end = Time(p.Stop, "yyyy-MM-dd HH:mm:ss"), start_timestamp = p.Start.ToString(), stop_timestamp = p.Stop.ToString(), channel_id = q["stream_id"]
                    })
                }),
                _ => Status(400, "Unknown action")
            };
        }

        private (int, string, string) Stalker(HttpListenerRequest request, System.Collections.Specialized.NameValueCollection q, string host)
        {
            var cookie = request.Headers["Cookie"] ?? string.Empty;
            var mac = cookie.Split(';').Select(c => c.Trim()).Where(c => c.StartsWith("mac=")).Select(c => Uri.UnescapeDataString(c.Substring(4))).FirstOrDefault();
            // A MAC with a "path" is registered only at that endpoint, as on a portal of its own.
            var account = List("macs").FirstOrDefault(m => string.Equals(S(m, "mac"), mac, StringComparison.OrdinalIgnoreCase) && (S(m, "path") ?? request.Url.AbsolutePath) == request.Url.AbsolutePath);
            var call = q["type"] + ":" + q["action"];
            if (call == "stb:handshake")
            {
                if (account == null)
                {
                    return Json(new { js = new { } });
                }
                var token = Guid.NewGuid().ToString("N").ToUpperInvariant();
                tokens[token] = mac;
                return Json(new { js = new { token } });
            }
            var bearer = (request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty);
            if (account == null || !tokens.TryGetValue(bearer, out var owner) || owner != mac)
            {
                return Status(401, "Authorization failed.");
            }
            var page = int.TryParse(q["p"], out var p) && p > 0 ? p : 1;
            object Paged(IEnumerable<object> items) => new { js = new { total_items = items.Count(), max_page_items = PageSize, data = items.Skip((page - 1) * PageSize).Take(PageSize) } };
            IEnumerable<object> Categories(string key) => List(key).Select(c => new { id = S(c, "id"), title = S(c, "name"), alias = S(c, "name").ToLowerInvariant() });
            var series = Find("series", q["movie_id"]);
            var episode = Episodes().FirstOrDefault(e => S(e, "id") == q["series"]);
            var item = episode ?? Find("movies", Path.GetFileNameWithoutExtension(q["cmd"] ?? string.Empty));
            var channel = Find("channels", q["ch_id"] ?? Path.GetFileNameWithoutExtension((q["cmd"] ?? string.Empty).Split(' ')[^1]));
            return call switch
            {
                "stb:get_profile" => Json(new { js = new { id = S(account, "mac").Replace(":", string.Empty), mac, status = 0, sn = q["sn"], stb_type = q["stb_type"], device_id = q["device_id"], device_id2 = q["device_id2"], image_version = q["ver"] } }),
                "account_info:get_main_info" => Json(new { js = new { mac, phone = string.Empty, status = S(account, "status"), end_date = S(account, "end_date") } }),
                "itv:get_genres" => Json(new { js = Categories("live_categories") }),
                "vod:get_categories" => Json(new { js = Categories("vod_categories") }),
                "series:get_categories" => Json(new { js = Categories("series_categories") }),
                "itv:get_ordered_list" => Json(Paged(InCategory(List("channels"), q["genre"]).Select((c, i) => new { id = S(c, "id"), name = S(c, "name"), number = i + 1, cmd = $"ffmpeg {host}/play/ch/{S(c, "id")}.ts", logo = $"{host}/{S(c, "logo")}", use_http_tmp_link = S(c, "tmp_link"), xmltv_id = S(c, "id") }))),
                "vod:get_ordered_list" => Json(Paged(InCategory(List("movies"), q["category"]).Select(m => new { id = S(m, "id"), name = S(m, "name"), cmd = $"/media/{S(m, "id")}.mpg", screenshot_uri = string.Empty, description = S(m, "plot") }))),
                "series:get_ordered_list" when series == null => Json(Paged(InCategory(List("series"), q["category"]).Select(s => new { id = S(s, "id"), name = S(s, "name"), screenshot_uri = string.Empty, description = S(s, "plot") }))),
                "series:get_ordered_list" when string.IsNullOrEmpty(q["season_id"]) || q["season_id"] == "0" =>
                    Json(Paged(series["seasons"].AsArray().Select((s, n) => new { id = $"{S(series, "id")}:{n + 1}", name = $"Season {n + 1}", screenshot_uri = string.Empty, description = S(series, "plot") }))),
                "series:get_ordered_list" => Json(Paged(series["seasons"].AsArray().ElementAtOrDefault(int.Parse(q["season_id"].Split(':')[^1]) - 1)?.AsArray()
                    .Select(e => new { id = S(e, "id"), name = S(e, "title"), cmd = $"/media/series/{S(series, "id")}.mpg", screenshot_uri = string.Empty, description = S(e, "plot") }) ?? [])),
                "itv:create_link" => Json(new { js = new { id = S(channel, "id"), cmd = channel == null ? string.Empty : $"ffmpeg {host}/play/ch/{S(channel, "id")}.ts?play_token={bearer.Substring(0, 8)}" } }),
                "vod:create_link" => Json(new { js = new { id = S(item, "id"), cmd = item == null ? string.Empty : $"ffmpeg {host}/play/vod/{S(item, "id")}.{S(item, "ext")}" } }),
                "itv:get_short_epg" => Json(new
                {
                    js = Epg(channel).Take(int.TryParse(q["size"], out var size) ? size : 4).Select((e, i) => new
                    { id = (i + 1).ToString(), ch_id = q["ch_id"], name = e.Title, descr = e.Descr, t_time = Time(e.Start, "HH:mm"), t_time_to = Time(e.Stop, "HH:mm"), start_timestamp = e.Start, stop_timestamp = e.Stop })
                }),
                _ => Status(404, "Unknown action")
            };
        }
    }
}
