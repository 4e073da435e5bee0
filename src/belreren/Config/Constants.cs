namespace belreren.Config
{
    /// <summary>
    /// File names and path markers that SettingsMng uses.
    /// </summary>
    public static class Constants
    {
        public const string AppName = "belreren";

        /// <summary>
        /// Pointer file in the application data folder; its one key is read back as ConfigItem.Location.
        /// </summary>
        public const string SettingsFile = "belreren.json";

        public const string PathString = nameof(ConfigItem.Location);

        public const string OptionsFilename = "settings.json";

        public const string Theme = "Dark";

        public const string RecordingsDirectory = "Record";

        public const string SnapshotsDirectory = "Snapshots";

        public const string SubtitleTemp = "belreren_subtitles";

        /// <summary>
        /// A portable path marker in stored locations, replaced by this machine's StandardPath.
        /// </summary>
        public const string PortPath = "%PORTABLE%";

        public static readonly string StandardPath = System.AppContext.BaseDirectory.TrimEnd('\\', '/');
    }
}
