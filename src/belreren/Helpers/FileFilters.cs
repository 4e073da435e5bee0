namespace belreren.Helpers
{
    /// <summary>
    /// File types the player opens. Extensions are upper case with their dot.
    /// </summary>
    public static class FileFilters
    {
        public static readonly string[] MediaExtensions =
        {
            ".MP4", ".MKV", ".AVI", ".MOV", ".WMV", ".FLV", ".WEBM", ".MPG", ".MPEG", ".M4V", ".TS", ".M2TS", ".3GP", ".VOB", ".OGV",
            ".MP3", ".AAC", ".FLAC", ".WAV", ".OGG", ".OPUS", ".M4A", ".WMA"
        };

        public static readonly string[] SubtitleExtensions = { ".SRT", ".ASS", ".SSA", ".SUB", ".VTT", ".SMI" };

        public static readonly string[] ImageExtensions = { ".JPEG", ".JPG", ".JFIF", ".PNG" };

        /// <summary>
        /// Dialog filter format: label|patterns pairs joined by |. The media patterns repeat
        /// MediaExtensions by hand, plus .m3u and .m3u8.
        /// </summary>
        public const string OpenFilter =
            "Media and playlists|*.mp4;*.mkv;*.avi;*.mov;*.wmv;*.flv;*.webm;*.mpg;*.mpeg;*.m4v;*.ts;*.m2ts;*.3gp;*.vob;*.ogv;" +
            "*.mp3;*.aac;*.flac;*.wav;*.ogg;*.opus;*.m4a;*.wma;*.m3u;*.m3u8|Playlists|*.m3u;*.m3u8|All files|*.*";
    }
}
