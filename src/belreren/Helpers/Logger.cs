/*
 * Prefixes each message with a millisecond timestamp in invariant culture and appends it to the
 * log file in the settings' roaming directory when the settings instance has logging on. It falls
 * back to the debugger output when logging is off, no directory is set, or the write fails with an
 * I/O or access error.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using belreren.Config;

namespace belreren.Helpers
{
    /// <summary>
    /// Writes log lines to a file in the storage directory when logging is on, else to the debugger.
    /// </summary>
    public class Logger
    {
        public const string LogFile = "belreren.log";

        private readonly SettingsMng settings;
        private readonly object sync = new object();

        public Logger(SettingsMng settings)
        {
            this.settings = settings;
        }

        public void Write(string message)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + message;
            if (settings?.Instance == null || !settings.Instance.IsLogging || string.IsNullOrEmpty(settings.RoamingDir))
            {
                Debug.WriteLine(line);
                return;
            }
            try
            {
                // Serializes appends made through this instance so lines written from different
                // threads do not interleave within the file.
                lock (sync)
                {
                    Directory.CreateDirectory(settings.RoamingDir);
                    File.AppendAllText(Path.Combine(settings.RoamingDir, LogFile), line + Environment.NewLine);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Debug.WriteLine(line);
            }
        }
    }
}
