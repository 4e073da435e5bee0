// Stand-in for the outside mpv wrapper library: its string and path helpers.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace libmpv.Extensions
{
    public static class StringExtensions
    {
        public const string Empty = "";

        public static bool Any(this string s) => !string.IsNullOrEmpty(s);

        public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

        public static string TrimFast(this string s, params char[] chars)
        {
            if (s == null) return Empty;
            return chars.Length == 0 ? s.Trim() : s.Trim(chars);
        }

        public static bool IsDigit(this string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            foreach (char c in s)
                if (c < '0' || c > '9') return false;
            return true;
        }

        public static long ParseLong(this string s) =>
            long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? v : 0;

        public static int ParseInt(this string s) =>
            int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0;

        public static string UnixTimeStampToString(this long seconds) =>
            DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime.ToString(CultureInfo.CurrentCulture);

        public static long CurrentUnixTimestamp() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public static bool IsHttp(this string s) =>
            s != null && (s.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || s.StartsWith("https://", StringComparison.OrdinalIgnoreCase));

        public static int IndexOfAnyArray(this string s, string[] values) => IndexOfAny(s, values, StringComparison.Ordinal);

        public static int IndexOfAnyArrayInsensitive(this string s, string[] values) => IndexOfAny(s, values, StringComparison.OrdinalIgnoreCase);

        private static int IndexOfAny(string s, string[] values, StringComparison comparison)
        {
            if (s == null) return -1;
            foreach (string v in values)
            {
                int i = s.IndexOf(v, comparison);
                if (i != -1) return i;
            }
            return -1;
        }

        public static int FastIndexOfString(this string s, string value) => s == null ? -1 : s.IndexOf(value, StringComparison.Ordinal);

        public static int FastIndexOfIgnoreCase(this string s, string value) => s == null ? -1 : s.IndexOf(value, StringComparison.OrdinalIgnoreCase);

        public static string UnsafeSubstring(this string s, int start, int length) => s.Substring(start, length);

        public static int IndexOfQuick(this string s, char c, int start) => s.IndexOf(c, start);

        public static bool EqualsFast(this string s, string other) => string.Equals(s, other, StringComparison.Ordinal);

        public static string FastToUpper(this string s) => s?.ToUpperInvariant();

        public static string SafeExtension(this string path)
        {
            try { return Path.GetExtension(path) ?? Empty; }
            catch { return Empty; }
        }

        public static string SafeFileName(this string path)
        {
            try { return Path.GetFileName(path) ?? Empty; }
            catch { return Empty; }
        }

        public static bool TryGetFromBase64String(this string s, out string result)
        {
            result = null;
            if (string.IsNullOrEmpty(s)) return false;
            try
            {
                result = Encoding.UTF8.GetString(Convert.FromBase64String(s));
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        // Translation lookup: the key is its own text here.
        public static string GetT(this string key) => key;

        public static string ToPath(this Environment.SpecialFolder folder) => Environment.GetFolderPath(folder);

        public static void DeleteSubFiles(this string directory, string fileName)
        {
            if (!Directory.Exists(directory)) return;
            foreach (string file in Directory.GetFiles(directory, fileName))
                File.Delete(file);
        }
    }
}
