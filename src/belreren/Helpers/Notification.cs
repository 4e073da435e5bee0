namespace belreren.Helpers
{
    /// <summary>
    /// Named notification texts of the player page.
    /// </summary>
    public static class Notification
    {
        public const string StopTimer = "Recording stopped";
        public const string HidePlaylist = "Hide playlist: L";
        public const string ShowPlaylist = "Show playlist: L";
        public const string SubtitleFile = "Subtitle file: ";
        // The property whose change shows a new notification text.
        public const string NotificationMessageChanged = "NotificationMessage";
    }
}
