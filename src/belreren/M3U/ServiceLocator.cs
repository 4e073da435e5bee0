using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using belreren.Classes;
using belreren.M3U.Models;
using belreren.M3U.Stalker;
using belreren.M3U.Xtream;

namespace belreren.M3U;

/// <summary>
/// Hands out the portal clients, which work for the account opened last.
/// </summary>
public static class ServiceLocator
{
    private static readonly XtreamClient xtreamClient = new();
    private static readonly MagClient magClient = new();
    private static readonly DataService dataService = new();
    private static Account current;

    public static XtreamClient GetXtreamClient() => xtreamClient;

    public static MagClient GetMagClient() => magClient;

    public static IM3UFile GetPortalClient() => M3UFile.Instance;

    public static DataService GetDataService() => dataService;

    /// <summary>
    /// The account's kind: a MAC makes it a Stalker portal, a user name and password an Xtream
    /// portal, anything else a playlist at its Address.
    /// </summary>
    private static PortalType KindOf(Account account) =>
        !string.IsNullOrWhiteSpace(account.Mac) ? PortalType.Mac
        : !string.IsNullOrWhiteSpace(account.Username) && !string.IsNullOrWhiteSpace(account.Password) ? PortalType.UserPass
        : PortalType.Playlist;

    /// <summary>
    /// Logs in and loads what the player page opens with; throws when the portal refuses the account.
    /// </summary>
    public static async Task<PlaylistData> OpenAccountAsync(Account account, CancellationToken ct)
    {
        var data = new PlaylistData { EntryType = KindOf(account) };
        switch (data.EntryType)
        {
            case PortalType.Mac:
                magClient.Open(account);
                await magClient.RefreshTokenAsync(ct);
                data.AccountInfo = await magClient.GetUserInfoAsync(ct);
                data.Entry = await magClient.GetGenresAsync(ct);
                data.VodCategories = await magClient.GetCategoriesAsync("vod", ct);
                data.SeriesCategories = await magClient.GetCategoriesAsync("series", ct);
                break;
            case PortalType.UserPass:
                xtreamClient.Open(account.Address, account.Username, account.Password, account.UserAgent);
                data.AccountInfo = await xtreamClient.GetUserInfoAsync(ct) ?? throw new UnauthorizedAccessException("The portal refused this user name and password.");
                data.Entry = await xtreamClient.GetCategoriesAsync("get_live_categories", ct);
                data.VodCategories = await xtreamClient.GetCategoriesAsync("get_vod_categories", ct);
                data.SeriesCategories = await xtreamClient.GetCategoriesAsync("get_series_categories", ct);
                break;
            default:
                var address = account.Address?.Trim() ?? string.Empty;
                data.Entry = address.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                    ? await M3UFile.Instance.LoadFromUrlAsync(address, account.UserAgent, ct)
                    : await M3UFile.Instance.LoadFromFileAsync(address, ct);
                if (data.Entry.Count == 0)
                {
                    throw new InvalidDataException("The playlist holds no entries.");
                }
                break;
        }
        current = account;
        return data;
    }

    /// <summary>
    /// Logs the opened account in again: a new Stalker token, or the Xtream credentials checked again.
    /// </summary>
    internal static async Task ReloadAsync(CancellationToken ct)
    {
        if (current == null)
        {
            return;
        }
        if (KindOf(current) == PortalType.Mac)
        {
            await magClient.RefreshTokenAsync(ct);
        }
        else if (KindOf(current) == PortalType.UserPass && await xtreamClient.GetUserInfoAsync(ct) == null)
        {
            throw new UnauthorizedAccessException("The portal refused this user name and password.");
        }
    }
}

/// <summary>
/// Reloads the session of the opened account.
/// </summary>
public class DataService
{
    public Task ReloadAsync(CancellationToken ct) => ServiceLocator.ReloadAsync(ct);
}
