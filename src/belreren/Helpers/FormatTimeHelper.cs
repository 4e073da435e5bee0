using System;
using System.Globalization;

namespace belreren.Helpers
{
    public static class FormatTimeHelper
    {
        /// <summary>
        /// Formats seconds as "HH:mm:ss", e.g. 65 as "00:01:05"; negative or invalid values give "00:00:00".
        /// </summary>
        public static string ConvertSecToTime(double seconds)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0)
                seconds = 0;
            var time = TimeSpan.FromSeconds(Math.Floor(seconds));
            return ((int)time.TotalHours).ToString("00", CultureInfo.InvariantCulture) + time.ToString(@"\:mm\:ss", CultureInfo.InvariantCulture);
        }
    }
}
