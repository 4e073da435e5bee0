using System;
using System.Net.Http;

namespace belreren.Helpers
{
    public static class UpdateChecker
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Downloads a text synchronously; an empty string when the download fails.
        /// </summary>
        public static string DownloadText(string url)
        {
            try
            {
                return Client.GetStringAsync(url).GetAwaiter().GetResult() ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
