using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace belreren.M3U;

/// <summary>
/// The HTTP and JSON plumbing the playlist reader and the portal clients share.
/// </summary>
internal static class PortalHttp
{
    internal const string DefaultUserAgent = "Mozilla/5.0 (QtEmbedded; U; Linux; C) AppleWebKit/533.3 (KHTML, like Gecko) MAG200 stbapp ver: 2 rev: 250 Safari/533.3";

    /// <summary>
    /// Logo size given to the rows the clients make (the settings' default; the page has its own).
    /// </summary>
    internal const double LogoSize = 30;

    // Cookies are sent by hand (the Stalker mac cookie), so the handler keeps none.
    private static readonly HttpClient client = new(new SocketsHttpHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(30) };

    internal static async Task<HttpResponseMessage> GetAsync(string url, string userAgent, CancellationToken ct, params (string Name, string Value)[] headers)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.TryAddWithoutValidation("User-Agent", string.IsNullOrWhiteSpace(userAgent) ? DefaultUserAgent : userAgent);
        foreach (var (name, value) in headers)
        {
            request.Headers.TryAddWithoutValidation(name, value);
        }
        var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
        if (!response.IsSuccessStatusCode)
        {
            response.Dispose();
            throw new HttpRequestException($"{url.Split('?')[0]}: {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);
        }
        return response;
    }

    internal static async Task<JsonElement> GetJsonAsync(string url, string userAgent, CancellationToken ct, params (string Name, string Value)[] headers)
    {
        using var response = await GetAsync(url, userAgent, ct, headers);
        using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct));
        return doc.RootElement.Clone();
    }

    /// <summary>
    /// A member as text, whether the portal sent it as a string or a number; null when absent.
    /// </summary>
    internal static string Str(this JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) ? v.ValueKind switch
        {
            JsonValueKind.String => v.GetString(),
            JsonValueKind.Null or JsonValueKind.Undefined => null,
            _ => v.GetRawText()
        } : null;

    internal static long Long(this JsonElement e, string name) => long.TryParse(e.Str(name), out var n) ? n : 0;

    internal static JsonElement Get(this JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) ? v : default;

    /// <summary>
    /// The items of an array, or the values of an object (portals send lists either way).
    /// </summary>
    internal static IEnumerable<JsonElement> Items(this JsonElement e) => e.ValueKind switch
    {
        JsonValueKind.Array => e.EnumerateArray(),
        JsonValueKind.Object => e.EnumerateObject().Select(p => p.Value),
        _ => []
    };

    /// <summary>
    /// An address as a Uri, taken as http:// when it names no scheme.
    /// </summary>
    internal static Uri ToUri(string address) => new(address.Contains("://") ? address.Trim() : "http://" + address.Trim());

    /// <summary>
    /// An HTTP, JSON or time-out failure; a cancellation the caller asked for is none.
    /// </summary>
    internal static bool IsFailure(Exception e, CancellationToken ct) =>
        e is HttpRequestException or JsonException or TaskCanceledException && !ct.IsCancellationRequested;

    internal static string Esc(string value) => Uri.EscapeDataString(value ?? string.Empty);
}
