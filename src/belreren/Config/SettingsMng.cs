/*
 * Resolves where the program keeps its options file, then loads, repairs and saves those options
 * as JSON. The constructor reads a small pointer file under the application data folder to choose
 * RoamingDir, falling back to the documents folder and then to an application-data subfolder, and
 * records the choice with WriteSettings. LoadConfig must then be called to fill Instance from
 * RoamingDir's options file, either correcting bad values or building defaults. SaveConfig writes
 * Instance back to the same directory. File reads and writes sit in catch-all blocks, so a failure
 * leaves a fallback value instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using libmpv;
using libmpv.Extensions;

namespace belreren.Config
{
    /// <summary>
    /// Provides methods for creating or storing the program settings.
    /// </summary>
    public class SettingsMng
    {
        /// <summary>
        /// Instantiates a new instance of <see cref="SettingsMng"/>.
        /// </summary>
        public SettingsMng()
        {
            // Default settings file
            SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.SettingsFile);

            // A failure while reading the pointer file or during the documents-folder fallback
            // lands in the catch, which clears RoamingDir so the application-data fallback below
            // is used.
            try
            {
                // The pointer file is read only if it exists; on a first run the documents-folder
                // branch below is taken instead.
                if (File.Exists(SettingsPath))
                {
                    using (var fileStream = File.OpenRead(SettingsPath))
                    {
                        var configItem = Json.JsonSerializer.DeserializeObject<ConfigItem>(fileStream);
                        // A file holding no Location leaves RoamingDir empty, so the documents
                        // folder below is taken.
                        if (configItem != null && configItem.Location.Any())
                        {
                            // The same PortPath-to-StandardPath substitution is applied to the
                            // recording, snapshot and subtitle paths in LoadConfig.
                            RoamingDir = configItem.Location.Replace(Constants.PortPath, Constants.StandardPath);
                        }
                    }
                }
                if (RoamingDir.IsNullOrEmpty())
                {
                    // The documents folder becomes the storage directory when the pointer file
                    // supplied none, and WriteSettings then records it so later starts read it
                    // from the pointer file.
                    RoamingDir = Environment.SpecialFolder.MyDocuments.ToPath();
                    if (RoamingDir.Any())
                    {
                        WriteSettings(RoamingDir);
                        Environment.CurrentDirectory.DeleteSubFiles(Constants.SettingsFile);
                    }
                }
            }
            catch
            {
                // Clearing the value here, rather than keeping a half-set one, forces the
                // application-data fallback below.
                RoamingDir = string.Empty;
            }

            // Reached when neither the pointer file nor the documents folder produced a directory,
            // or when an exception cleared RoamingDir.
            if (RoamingDir.IsNullOrEmpty())
            {
                // Get roaming location.
                RoamingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.AppName);
                // The fallback is also written to the pointer file; WriteSettings ignores its own
                // failures, so an unwritable pointer file only means the same resolution runs
                // again on the next start.
                WriteSettings(RoamingDir);
            }
        }

        #region Properties
        /// <summary>
        /// Gets the <see cref="SettingsItem"/> instance.
        /// </summary>
        public SettingsItem Instance { get; private set; }

        /// <summary>
        /// Gets the storage directory path.
        /// </summary>
        public string RoamingDir { get; set; }

        /// <summary>
        /// Gets the file path of the settings file.
        /// </summary>
        public string SettingsPath { get; private set; }
        #endregion

        /// <summary>
        /// Loads the program settings.
        /// </summary>
        public void LoadConfig()
        {
            // Instance stays null until this method runs, so calling SaveConfig before LoadConfig
            // writes nothing.
            if (RoamingDir.Any())
            {
                // Default settings file
                var path = Path.Combine(RoamingDir, Constants.OptionsFilename);

                // A missing file, a failed read, a null result or a Theme failing its Any() check
                // all fall through to the defaults below, which are then saved.
                if (File.Exists(path))
                {
                    try
                    {
                        using (var fileStream = File.OpenRead(path))
                        {
                            Instance = Json.JsonSerializer.DeserializeObject<SettingsItem>(fileStream);
                        }

                        if (Instance != null && Instance.Theme.Any())
                        {
                            // Each check below replaces an out-of-range value with the value the
                            // defaults use; for example, Width 320 becomes 750 while 321 is kept,
                            // and Volume 0 or 120 becomes 50.
                            if (Instance.Width <= 320)
                                Instance.Width = 750.0;

                            if (Instance.Height <= 180)
                                Instance.Height = 450.0;

                            if (Instance.AccountSize < 80)
                                Instance.AccountSize = 140.0;

                            if (Instance.NetworkTimeout <= 0)
                                Instance.NetworkTimeout = 60;

                            if (Instance.Volume <= 0 || Instance.Volume > 100)
                                Instance.Volume = 50.0;

                            if (Instance.Contrast < -100 || Instance.Contrast > 100)
                                Instance.Contrast = 0.0;

                            if (Instance.Brightness < -100 || Instance.Brightness > 100)
                                Instance.Brightness = 0.0;

                            if (Instance.Saturation < -100 || Instance.Saturation > 100)
                                Instance.Saturation = 0.0;

                            if (Instance.Hue < -100 || Instance.Hue > 100)
                                Instance.Hue = 0.0;

                            if (Instance.PlaylistWidth <= 150)
                                Instance.PlaylistWidth = 250.0;

                            if (Instance.PlayerFontSize < 8)
                                Instance.PlayerFontSize = 12.667;

                            if (Instance.LogoSize < 20)
                                Instance.LogoSize = 30.0;
                            
                            if (Instance.PipWidth <= 0)
                                Instance.PipWidth = 640.0;
                            
                            if (Instance.PipHeight <= 0)
                                Instance.PipHeight = 360.0;

                            if (Instance.DigitalClockFontSize < 8.0)
                                Instance.DigitalClockFontSize = 26.667;

                            if (Instance.AudioDevice.IsNullOrEmpty())
                                Instance.AudioDevice = string.Empty;

                            if (Instance.Pin == null)
                                Instance.Pin = string.Empty;

                            // An empty agent gets the default; otherwise each "; " and "+ "
                            // becomes "@ ", so "Box; Linux+ 1.0" loads as "Box@ Linux@ 1.0".
                            Instance.PlayerUserAgent = Instance.PlayerUserAgent.IsNullOrEmpty()
                                ? @"Standard/2.0 (compatible@ StbMacV8;Ubuntu@ UKTV@ 1.2.39-3@ MIPS)"
                                : Instance.PlayerUserAgent.Replace(@"; ", @"@ ").Replace(@"+ ", @"@ ");

                            // An empty path gets a default under the personal folder; a set path
                            // gets the same PortPath-to-StandardPath substitution as the stored
                            // directory.
                            if (Instance.RecordingLocation.IsNullOrEmpty())
                                Instance.RecordingLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Constants.AppName, Constants.RecordingsDirectory);
                            else
                                Instance.RecordingLocation = Instance.RecordingLocation.Replace(Constants.PortPath, Constants.StandardPath);

                            if (Instance.SnapshotsLocation.IsNullOrEmpty())
                                Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Constants.AppName, Constants.SnapshotsDirectory);
                            else
                                Instance.SnapshotsLocation = Instance.SnapshotsLocation.Replace(Constants.PortPath, Constants.StandardPath);

                            Instance.SubtitleLocation = Instance.SubtitleLocation.IsNullOrEmpty()
                                ? Path.Combine(Path.GetTempPath(), Constants.SubtitleTemp)
                                : Instance.SubtitleLocation.Replace(Constants.PortPath, Constants.StandardPath);

                            // Returning here skips SaveConfig, so the corrections stay in memory
                            // only until SaveConfig is called.
                            return;
                        }
                    }
                    catch { }
                }
            }

            // Set default value.
            Instance = new SettingsItem
            {
                Theme = Constants.Theme,
                Width = 750,
                Height = 450,
                IsMaximized = false,
                AutoUpdate = true,
                IsLogging = false,

                SortType = 0,
                AccountSize = 140,
                AccountView = false,

                IsLogo = false,
                LogoSize = 30,

                IsOsd = true,
                AutohidePlaylist = true,

                Volume = 50,
                Contrast = 0,
                Brightness = 0,
                Saturation = 0,
                Hue = 0,

                RepeatMode = 0,
                
                IsDigitalClock = false,
                DigitalClockFontSize = 26.667,
                DigitalClockAlignment = 0,

                PipWidth = 640,
                PipHeight = 360,
                PipTop = 0,
                PipLeft = 0,
                
                PlaylistWidth = 250,
                PlayerFontSize = 12.667,
                AudioDevice = string.Empty,
                PlayerUserAgent = "Standard/2.0 (compatible@ StbMacV8;Ubuntu@ UKTV@ 1.2.39-3@ MIPS)",
                HeaderFields = string.Empty,
                Referrer = string.Empty,
                HttpProxy = string.Empty,
                NetworkTimeout = 60,
                RecordingLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Constants.AppName, Constants.RecordingsDirectory),
                SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Constants.AppName, Constants.SnapshotsDirectory),
                SubtitleLocation = Path.Combine(Path.GetTempPath(), Constants.SubtitleTemp),
                Pin = string.Empty
            };

            // Writing the defaults immediately means the next LoadConfig finds a valid file
            // instead of rebuilding them.
            SaveConfig();
        }

        /// <summary>
        /// Writes the program settings.
        /// </summary>
        /// <param name="configLocation">The settings file path.</param>
        public void WriteSettings(string configLocation)
        {
            // configLocation is a directory, not a file path; the file written is always
            // SettingsPath.
            if (SettingsPath.IsNullOrEmpty())
                return;

            try
            {
                // File.Create truncates any existing pointer file, so only the latest location is
                // kept.
                using (var fileStream = File.Create(SettingsPath))
                {
                    // The constructor reads this file back as a ConfigItem and uses its Location,
                    // so this key must map to that property for the choice to survive a restart.
                    var val = new Dictionary<string, object> { { Constants.PathString, configLocation } };
                    Json.JsonSerializer.SerializeObject(fileStream, val);
                }
            }
            catch { }
        }

        /// <summary>
        /// Saves the current settings to the settings file.
        /// </summary>
        public void SaveConfig()
        {
            if (Instance == null)
                return;

            // Guards against a RoamingDir cleared after construction; the fallback matches the
            // constructor's last resort.
            if (RoamingDir.IsNullOrEmpty())
                RoamingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.AppName);

            try
            {
                // CreateDirectory also builds missing parent folders, so a new location needs no
                // other setup.
                if (!Directory.Exists(RoamingDir))
                    Directory.CreateDirectory(RoamingDir);
                
                // Overwrites the whole options file; a failed write is ignored and leaves Instance
                // unchanged in memory.
                using (var fileStream = File.Create(Path.Combine(RoamingDir, Constants.OptionsFilename)))
                {
                    Json.JsonSerializer.SerializeObject(fileStream, Instance);
                }
            }
            catch { }
        }
    }
}
