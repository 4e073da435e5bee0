/*
 * Groups the player page's fixed strings: resource keys, playlist extensions and markers, dialog
 * titles and filters, notification and log texts, and the parts of snapshot file names. Texts
 * ending in a space or ": " are prefixes that a value is appended to, and LPassedToMpv, starting
 * with a space, is a suffix.
 */
namespace belreren.Helpers
{
    /// <summary>
    /// Named texts, extensions and resource keys of the player page (keys match PlayerPage.xaml).
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// These five values equal their names without the L, matching the resource keys the
        /// summary refers to.
        /// </summary>
        public const string LHidePanel = "HidePanel";
        public const string LShowPanel = "ShowPanel";
        public const string LRepeatOne = "RepeatOne";
        public const string LRepeatAll = "RepeatAll";
        public const string LRepeatOff = "RepeatOff";

        /// <summary>
        /// Upper case with the leading dot, so an extension compared against them must be in the
        /// same case or compared case-insensitively.
        /// </summary>
        public const string LM3u = ".M3U";
        public const string LM3u8 = ".M3U8";
        public const string LM3uMarker = "type=m3u";
        // A pasted text holding LDrivePath at index 1 ("C:\...") is a local path.
        public const string LHttp = "http";
        public const string LDrivePath = ":\\";

        public const string LOpenMedia = "Open media";
        public const string LAddSubtitle = "Add subtitle";
        /// <summary>
        /// File dialog filter syntax: description|pattern pairs separated by bars, with several
        /// patterns joined by semicolons.
        /// </summary>
        public const string LSubtitleFilter = "Subtitles|*.srt;*.ass;*.ssa;*.sub;*.vtt;*.smi|All files|*.*";
        public const string LSubLoaded = "Subtitle loaded: ";
        public const string LOffline = "Offline";
        public const string LStopping = "Stopping playback";
        public const string LNotificationStopping = "Stopping";
        public const string LPlayerClosed = "Player closed";
        /// <summary>
        /// Hours, minutes and seconds all zero, in the hh:mm:ss form of a media time.
        /// </summary>
        public const string LMediaTime = "00:00:00";
        /// <summary>
        /// Completed by LFull or LWindow.
        /// </summary>
        public const string LScreenMode = "Screen mode: ";
        public const string LFull = "full";
        public const string LWindow = "window";
        public const string LLinkCopied = "Link copied";
        public const string LAuto = "-1";
        public const string LAspectRatio = "Aspect ratio ";
        public const string LPassedToMpv = " passed to mpv";
        public const string LAppFolder = "belreren";
        public const string LSnapshotsFolder = "Snapshots";
        /// <summary>
        /// Prefix and extension fit GetTimestampedFilePath, giving names like
        /// Snapshot_yyyyMMdd_HHmmss.png.
        /// </summary>
        public const string LSnapshotPrefix = "Snapshot_";
        public const string LSnapshotExt = ".png";
        public const string LScreenSaved = "Snapshot saved";
        /// <summary>
        /// Composite format with two placeholders, {0} and {1}, to be filled in by string.Format.
        /// </summary>
        public const string LScreenSaveFailed = "Snapshot failed: {0}: {1}";
        public const string LScheduledTime = "Recording scheduled: ";
        public const string LFlowPlayMode = "Flow play mode";
        public const string LSingleRepeatMode = "Single repeat mode";
        public const string LSequentialPlayMode = "Sequential play mode";
        public const string LLogFlowMode = "Play mode: flow";
        public const string LLogRepeatCurrent = "Play mode: repeat current";
        public const string LLogSequential = "Play mode: sequential";
    }
}
