using System;
using System.Globalization;
using System.IO;

namespace belreren.Helpers
{
    public static class PathExtensions
    {
        /// <summary>
        /// Returns directory/prefix + yyyyMMdd_HHmmss + extension, creating the directory; a number is
        /// appended when that file already exists.
        /// </summary>
        public static string GetTimestampedFilePath(string directory, string prefix, string extension)
        {
            Directory.CreateDirectory(directory);
            string name = prefix + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
            string path = Path.Combine(directory, name + extension);
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(directory, name + "_" + i + extension);
            return path;
        }
    }
}
