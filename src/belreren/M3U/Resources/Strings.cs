namespace belreren.M3U.Resources
{
    /// <summary>
    /// Named texts and file extensions (upper case with the dot) of playlists.
    /// </summary>
    public static class Strings
    {
        public const string Extensions_Json = ".JSON";
        public const string Extensions_Playlist = ".M3U";
        public const string ChannelLogo = "Channel logo: {0}";
    }
}
