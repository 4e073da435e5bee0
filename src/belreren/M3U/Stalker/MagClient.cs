using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using belreren.Classes;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U.Stalker;

/// <summary>
/// Client of a Stalker/MAG middleware portal (load.php / portal.php JSON calls) for the account
/// opened last: a handshake token sent as a Bearer header, the MAC sent as a cookie.
/// </summary>
public class MagClient
{
    private Account account;
    private string endpoint, token;

    /// <summary>
    /// The call address: the address itself when it names a .php, else the host's
    /// stalker_portal/server/load.php or portal.php.
    /// </summary>
    internal void Open(Account opened)
    {
        account = opened;
        var uri = PortalHttp.ToUri(opened.Address);
        var host = uri.GetLeftPart(UriPartial.Authority);
        endpoint = uri.AbsolutePath.EndsWith(".php") ? uri.GetLeftPart(UriPartial.Path)
            : uri.AbsolutePath.Contains("/stalker_portal") ? host + "/stalker_portal/server/load.php" : host + "/portal.php";
        token = null;
    }

    private async Task<JsonElement> CallAsync(string query, CancellationToken ct)
    {
        var headers = new List<(string, string)>
        {
            ("Cookie", $"mac={PortalHttp.Esc(account.Mac)}; stb_lang=en; timezone={PortalHttp.Esc(account.TimeZone)}"),
            ("X-User-Agent", $"Model: {account.StbModel}; Link: Ethernet")
        };
        if (token != null)
        {
            headers.Add(("Authorization", "Bearer " + token));
        }
        return (await PortalHttp.GetJsonAsync($"{endpoint}?{query}&JsHttpRequest=1-xml", account.UserAgent, ct, headers.ToArray())).Get("js");
    }

    /// <summary>
    /// Handshake for a new token, then the device profile that makes the token valid.
    /// </summary>
    public async Task RefreshTokenAsync(CancellationToken ct)
    {
        token = null;
        var newToken = (await CallAsync("type=stb&action=handshake&token=", ct)).Str("token");
        if (string.IsNullOrEmpty(newToken))
        {
            throw new InvalidOperationException($"The portal refused MAC {account.Mac}.");
        }
        token = newToken;
        await CallAsync($"type=stb&action=get_profile&hd=1&auth_second_step=1&sn={PortalHttp.Esc(account.SerialNumber)}&stb_type={PortalHttp.Esc(account.StbModel)}" +
            $"&device_id={PortalHttp.Esc(account.DeviceID)}&device_id2={PortalHttp.Esc(account.DeviceID2)}&ver={PortalHttp.Esc(account.Firmware)}", ct);
    }

    internal async Task<MagUserInfo> GetUserInfoAsync(CancellationToken ct)
    {
        var info = await CallAsync("type=account_info&action=get_main_info", ct);
        return new MagUserInfo { status = info.Str("status"), exp_date = info.Str("end_date") ?? info.Str("phone") ?? string.Empty };
    }

    internal async Task<List<MagGenre>> GetGenresAsync(CancellationToken ct) =>
        (await CallAsync("type=itv&action=get_genres", ct)).Items().Select(g => new MagGenre { id = g.Str("id"), title = g.Str("title") }).ToList();

    internal async Task<List<MagCategory>> GetCategoriesAsync(string type, CancellationToken ct) =>
        (await CallAsync($"type={type}&action=get_categories", ct)).Items().Select(c => new MagCategory { id = c.Str("id"), title = c.Str("title") }).ToList();

    /// <summary>
    /// Every page of a get_ordered_list.
    /// </summary>
    private async Task<List<JsonElement>> GetListAsync(string query, CancellationToken ct)
    {
        var items = new List<JsonElement>();
        for (var page = 1; ; page++)
        {
            var js = await CallAsync($"{query}&action=get_ordered_list&p={page}", ct);
            var data = js.Get("data").Items().ToList();
            items.AddRange(data);
            if (data.Count == 0 || items.Count >= js.Long("total_items"))
            {
                return items;
            }
        }
    }

    private static PlaylistData ToPlaylist(List<JsonElement> items, Func<JsonElement, int, M3UEntry> make) =>
        new() { Entry = items.Select((e, i) => make(e, i + 1)).ToList() };

    public async Task<PlaylistData> GetLivePlaylistAsync(string genreId, CancellationToken ct) =>
        ToPlaylist(await GetListAsync("type=itv&genre=" + PortalHttp.Esc(genreId), ct), (c, i) =>
            new M3UEntry(i, c.Str("name"), c.Str("cmd"), c.Str("logo"), PortalHttp.LogoSize, c.Str("id"), null, null, (int)c.Long("use_http_tmp_link"), UrlTypeEnum.Live));

    /// <summary>
    /// The movies of a VOD category; their Url is the portal's cmd, turned into a link by GetPlayEntryAsync.
    /// </summary>
    public async Task<PlaylistData> GetMagPlaylistAsync(string categoryId, CancellationToken ct) =>
        ToPlaylist(await GetListAsync("type=vod&category=" + PortalHttp.Esc(categoryId), ct), (m, i) =>
            new M3UEntry(i, m.Str("name"), m.Str("cmd"), m.Str("screenshot_uri"), PortalHttp.LogoSize, m.Str("id"), null, m.Str("description"), 0, UrlTypeEnum.Vod));

    /// <summary>
    /// Series levels: 1 = the series of category <paramref name="id"/>, 2 = the seasons of
    /// series <paramref name="id"/>, 3 = the episodes of season <paramref name="id"/> of series
    /// <paramref name="seriesId"/>. Seasons keep their series id in StreamType for the next level.
    /// </summary>
    public async Task<PlaylistData> LoadCategoryPlaylistAsync(string seriesId, string title, string id, int level, CancellationToken ct)
    {
        var query = level switch
        {
            1 => "type=series&category=" + PortalHttp.Esc(id),
            2 => "type=series&movie_id=" + PortalHttp.Esc(id),
            _ => $"type=series&movie_id={PortalHttp.Esc(seriesId)}&season_id={PortalHttp.Esc(id)}"
        };
        var rowSeriesId = level == 2 ? id : seriesId;
        return ToPlaylist(await GetListAsync(query, ct), (s, i) =>
            new M3UEntry(i, s.Str("name"), level < 3 ? null : s.Str("cmd"), s.Str("screenshot_uri"), PortalHttp.LogoSize, s.Str("id"), level == 1 ? s.Str("id") : rowSeriesId, s.Str("description"), 0, UrlTypeEnum.Series));
    }

    /// <summary>
    /// create_link for a row's cmd (an episode also names itself in <paramref name="series"/>);
    /// a live link comes with the channel's EPG. Null when the portal gives no link (e.g. the token lapsed).
    /// </summary>
    public async Task<PlayEntry> GetPlayEntryAsync(UrlTypeEnum type, string cmd, string series, string id, CancellationToken ct)
    {
        string link;
        try
        {
            link = (await CallAsync($"type={(type == UrlTypeEnum.Live ? "itv" : "vod")}&action=create_link&cmd={PortalHttp.Esc(cmd)}" +
                $"&series={(type == UrlTypeEnum.Series ? PortalHttp.Esc(series) : string.Empty)}&forced_storage=0&disable_ad=0&download=0", ct)).Str("cmd");
        }
        catch (Exception e) when (e is HttpRequestException or JsonException)
        {
            return null;
        }
        if (string.IsNullOrWhiteSpace(link))
        {
            return null;
        }
        // Links read "ffmpeg URL": the player takes the URL.
        link = link.Trim();
        var space = link.IndexOf(' ');
        return new PlayEntry(space == -1 ? link : link.Substring(space + 1).Trim(), type == UrlTypeEnum.Live ? await GetEpgAsync(id, ct) : null);
    }

    /// <summary>
    /// The short EPG of a channel; null when the portal gives none (HTTP, JSON or time-out failure).
    /// </summary>
    public async Task<List<MagEpgItem>> GetEpgAsync(string channelId, CancellationToken ct)
    {
        try
        {
            return (await CallAsync("type=itv&action=get_short_epg&size=10&ch_id=" + PortalHttp.Esc(channelId), ct)).Items().Select(e => new MagEpgItem
            {
                name = e.Str("name"),
                descr = e.Str("descr"),
                start_timestamp = e.Long("start_timestamp"),
                stop_timestamp = e.Long("stop_timestamp"),
                t_time = e.Str("t_time"),
                t_time_to = e.Str("t_time_to")
            }).ToList();
        }
        catch (Exception e) when (PortalHttp.IsFailure(e, ct))
        {
            return null;
        }
    }
}
