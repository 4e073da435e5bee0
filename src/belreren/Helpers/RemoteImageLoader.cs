/*
 * Fetches image bytes over HTTP or HTTPS with one shared client, or from a local file when the
 * text is not an absolute http/https address. It checks the first three bytes for an image header
 * and decodes them into a frozen BitmapImage. Network, file-access and time-out failures give
 * null, while a cancellation the caller asked for still throws.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace belreren.Helpers
{
    /// <summary>
    /// Loads a logo or poster from a web address or a local file.
    /// </summary>
    public static class RemoteImageLoader
    {
        /// <summary>
        /// A request running past 30 seconds ends in TaskCanceledException while ct is not
        /// cancelled, which the filter in LoadImageAsync treats as a failure.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Returns a frozen image, or null for an empty address or content that is not an image.
        /// </summary>
        public static async Task<ImageSource> LoadImageAsync(string url, string userAgent, CancellationToken ct)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;

            byte[] bytes;
            try
            {
                bytes = await ReadBytesAsync(url, userAgent, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is IOException || ex is UnauthorizedAccessException || (ex is TaskCanceledException && !ct.IsCancellationRequested))
            {
                return null;
            }

            // Fewer than three bytes cannot pass the header check, so they give null just like a
            // failed download.
            if (bytes == null || bytes.Length < 3 || !ImageFormatDetector.IsImageHeader(bytes[0], bytes[1], bytes[2]))
                return null;

            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole stream during EndInit. Freeze lets the image cross to the UI
            // thread, since this method may resume on a pool thread after ConfigureAwait(false).
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();
            image.Freeze();
            return image;
        }

        private static async Task<byte[]> ReadBytesAsync(string url, string userAgent, CancellationToken ct)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, uri);
                if (!string.IsNullOrEmpty(userAgent))
                    request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                using var response = await Client.SendAsync(request, ct).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    return null;
                return await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
            }
            return File.Exists(url) ? await File.ReadAllBytesAsync(url, ct).ConfigureAwait(false) : null;
        }
    }
}
