namespace belreren.Config
{
    /// <summary>
    /// Stores configuration-file properties.
    /// </summary>
    public class ConfigItem
    {
        /// <summary>
        /// Storage directory recorded in the pointer file next to the application data; read by
        /// SettingsMng.
        /// </summary>
        public string Location { get; set; }
    }
}
