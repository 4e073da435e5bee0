namespace belreren.Helpers
{
    /// <summary>
    /// Named texts, extensions and resource keys of the player page (keys match PlayerPage.xaml).
    /// </summary>
    public static class ResourceHelper
    {
        public const string LJSb = "JSb";
        public const string LSSb = "SSb";
        public const string LRSb = "RSb";
        public const string LPd16 = "Pd16";
        public const string LG = "G";
        public const string LG16 = "G16";

        public const string LM3u = ".M3U";
        public const string LM3uE = ".M3U8";
        public const string LM3uUL = "type=m3u";
        // A pasted text holding LFileL at index 1 ("C:\...") is a local path.
        public const string LHttpL = "http";
        public const string LFileL = ":\\";

        public const string MVL = "Open media";
        public const string LAS = "Add subtitle";
        public const string LSubF = "Subtitles|*.srt;*.ass;*.ssa;*.sub;*.vtt;*.smi|All files|*.*";
        public const string LSubLoaded = "Subtitle loaded: ";
        public const string LOffline = "Offline";
        public const string LStopping = "Stopping playback";
        public const string LNotificationStopping = "Stopping";
        public const string LDMO = "Player closed";
        public const string LMediaTime = "00:00:00";
        public const string LChange = "Screen mode: ";
        public const string LFull = "full";
        public const string LWindow = "window";
        public const string LCopylink = "Link copied";
        public const string LAuto = "-1";
        public const string LAspectRatio = "Aspect ratio ";
        public const string LAspectR = "Aspect ratio ";
        public const string LPasMpv = " passed to mpv";
        public const string LNt = "belreren";
        public const string LSbl = "Snapshots";
        public const string LSnapshotPrefix = "Snapshot_";
        public const string LSnapshotExt = ".png";
        public const string LScreenSaved = "Snapshot saved";
        public const string LScreenSaveFailed = "Snapshot failed: {0}: {1}";
        public const string LScheduledTime = "Recording scheduled: ";
        public const string LFlowPlayMode = "Flow play mode";
        public const string LSingleRepeatMode = "Single repeat mode";
        public const string LSequentialPlayMode = "Sequential play mode";
        public const string LAFlow = "Play mode: flow";
        public const string LARc = "Play mode: repeat current";
        public const string LARs = "Play mode: sequential";
    }
}
