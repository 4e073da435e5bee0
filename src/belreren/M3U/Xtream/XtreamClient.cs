using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

namespace belreren.M3U.Xtream;

/// <summary>
/// Client of an Xtream Codes portal (player_api.php) for the account opened last.
/// Live rows carry the stream id in Url; movie and episode rows carry the container extension.
/// </summary>
public class XtreamClient
{
    private string host, user, pass, userAgent;

    internal void Open(string address, string username, string password, string agent)
    {
        host = PortalHttp.ToUri(address).GetLeftPart(System.UriPartial.Authority);
        user = username;
        pass = password;
        userAgent = agent;
    }

    private Task<JsonElement> ApiAsync(string query, CancellationToken ct) =>
        PortalHttp.GetJsonAsync($"{host}/player_api.php?username={PortalHttp.Esc(user)}&password={PortalHttp.Esc(pass)}{query}", userAgent, ct);

    /// <summary>
    /// user_info of the opened account; null when the portal does not accept its credentials.
    /// </summary>
    internal async Task<MagUserInfo> GetUserInfoAsync(CancellationToken ct)
    {
        var info = (await ApiAsync(string.Empty, ct)).Get("user_info");
        return info.Str("auth") != "1" ? null : new MagUserInfo
        {
            status = info.Str("status"),
            exp_date = info.Str("exp_date") ?? string.Empty,
            max_connections = info.Str("max_connections"),
            active_cons = info.Str("active_cons")
        };
    }

    internal async Task<List<XtreamCategory>> GetCategoriesAsync(string action, CancellationToken ct) =>
        (await ApiAsync("&action=" + action, ct)).Items()
            .Select(c => new XtreamCategory { category_id = c.Str("category_id"), category_name = c.Str("category_name") }).ToList();

    private async Task<PlaylistData> StreamsAsync(string query, UrlTypeEnum type, CancellationToken ct)
    {
        var index = 1;
        return new PlaylistData
        {
            Entry = (await ApiAsync(query, ct)).Items().Select(s => type == UrlTypeEnum.Live
                ? new M3UEntry(index++, s.Str("name"), s.Str("stream_id"), s.Str("stream_icon"), PortalHttp.LogoSize, s.Str("stream_id"), s.Str("stream_type"), null, 0, type)
                : new M3UEntry(index++, s.Str("name"), s.Str("container_extension"), s.Str("stream_icon"), PortalHttp.LogoSize, s.Str("stream_id"), s.Str("stream_type"), s.Str("plot"), 0, type)).ToList()
        };
    }

    public Task<PlaylistData> GetLivePlaylistAsync(string categoryId, CancellationToken ct) =>
        StreamsAsync("&action=get_live_streams&category_id=" + PortalHttp.Esc(categoryId), UrlTypeEnum.Live, ct);

    /// <summary>
    /// The movies of a VOD category.
    /// </summary>
    public Task<PlaylistData> GetXtreamPlaylistAsync(string categoryId, CancellationToken ct) =>
        StreamsAsync("&action=get_vod_streams&category_id=" + PortalHttp.Esc(categoryId), UrlTypeEnum.Vod, ct);

    /// <summary>
    /// Level 1: the series of the category with id <paramref name="id"/> (rows to open);
    /// otherwise the episodes of the series with that id, all seasons in order (playable rows).
    /// </summary>
    public async Task<PlaylistData> LoadCategoryPlaylistAsync(string id, int level, CancellationToken ct)
    {
        var index = 1;
        if (level == 1)
        {
            var series = await ApiAsync("&action=get_series&category_id=" + PortalHttp.Esc(id), ct);
            return new PlaylistData
            {
                Entry = series.Items().Select(s => new M3UEntry(index++, s.Str("name"), null, s.Str("cover"), PortalHttp.LogoSize, s.Str("series_id"), "series", s.Str("plot"), 0, UrlTypeEnum.Series)).ToList()
            };
        }
        var info = await ApiAsync("&action=get_series_info&series_id=" + PortalHttp.Esc(id), ct);
        return new PlaylistData
        {
            Entry = info.Get("episodes").Items().SelectMany(season => season.Items())
                .Select(e => new M3UEntry(index++, e.Str("title"), e.Str("container_extension"), e.Get("info").Str("movie_image"), PortalHttp.LogoSize, e.Str("id"), "series", e.Get("info").Str("plot"), 0, UrlTypeEnum.Series)).ToList()
        };
    }

    /// <summary>
    /// host/live|movie|series/user/pass/id.ext; a live row (id "null") names its stream in
    /// <paramref name="url"/> and plays as .ts, other rows give their extension in it.
    /// </summary>
    public string GetStreamUrl(string url, UrlTypeEnum urlType, string streamType, string id)
    {
        var account = $"{PortalHttp.Esc(user)}/{PortalHttp.Esc(pass)}";
        return urlType switch
        {
            UrlTypeEnum.Live => $"{host}/live/{account}/{(id == "null" ? url : id)}.ts",
            UrlTypeEnum.Series => $"{host}/series/{account}/{id}.{url}",
            _ => $"{host}/movie/{account}/{id}.{url}"
        };
    }

    /// <summary>
    /// The short EPG of a live row; <paramref name="url"/> is its stream id (or a stream URL ending in it).
    /// Null when the portal gives none (HTTP, JSON or time-out failure).
    /// </summary>
    public async Task<XtreamEpgListings> GetShortEpgAsync(string url, CancellationToken ct)
    {
        JsonElement epg;
        try
        {
            epg = await ApiAsync("&action=get_short_epg&limit=10&stream_id=" + PortalHttp.Esc(Path.GetFileNameWithoutExtension(url)), ct);
        }
        catch (System.Exception e) when (PortalHttp.IsFailure(e, ct))
        {
            return null;
        }
        return new XtreamEpgListings
        {
            epg_listings = epg.Get("epg_listings").Items().Select(e => new XtreamEpgItems
            {
                title = e.Str("title"),
                description = e.Str("description"),
                start_timestamp = e.Long("start_timestamp"),
                stop_timestamp = e.Long("stop_timestamp"),
                start = e.Str("start"),
                end = e.Str("end")
            }).ToList()
        };
    }
}
