// Stand-in for the outside mpv wrapper library: the player interface the program drives.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using libmpv.Host.Types;
using libmpv.Player.AudioDevice;
using libmpv.Player.Keepopen;

namespace libmpv.Player
{
    public interface IMpvPlayer
    {
        event EventHandler MediaLoaded;
        event EventHandler MediaPaused;
        event EventHandler MediaResumed;
        event EventHandler MediaFinished;
        event EventHandler<MpvErrorEventArgs> MediaError;

        MpvApi Api { get; }
        bool Loop { get; set; }
        bool AutoPlay { get; set; }
        KeepOpen KeepOpen { get; set; }
        int Volume { get; set; }
        bool IsMuted { get; set; }
        long Contrast { get; set; }
        long Brightness { get; set; }
        long Saturation { get; set; }
        long Hue { get; set; }
        string AudioDevice { get; set; }
        string AudioTrack { get; set; }
        string VideoTrack { get; set; }
        string SubtitleTrack { get; set; }
        int SubFontSize { get; set; }
        int SubPos { get; set; }
        double SubDelay { get; set; }
        int SubSeek { get; set; }
        string AspectRatio { get; set; }
        bool IsDeinterlace { get; set; }
        long OsdFontSize { get; set; }
        string OsdColor { get; set; }
        long OsdBorderSize { get; set; }
        string OsdBorderColor { get; set; }
        string HeaderFields { get; set; }
        string Referrer { get; set; }
        string UserAgent { get; set; }
        int NetworkTimeout { get; set; }
        string HttpProxy { get; set; }
        double Position { get; set; }
        double Duration { get; }
        string MediaTitle { get; }
        string CurrentUrl { get; }
        bool IsPlaying { get; }
        bool IsMediaLoaded { get; }
        bool IsPausedForCache { get; }
        bool IsRecording { get; }
        bool IsAddedSub { get; }
        Dictionary<TrackType, Dictionary<string, string>> TrackList { get; }

        void Load(string url, string title, bool replace);
        void Resume();
        void Pause();
        void Stop();
        Task SeekAsync(double seconds, bool backward);
        void StartRecording(string path);
        void StopRecording();
        void AddSubtitle(string path);
        void RemoveSubtitle();
        void TakeSnapshot(string path);
        void ShowInfo();
        void ShowText(string text, string title);
        void LoadConfig(string path);
        void LoadScripts(string path);
        List<AudioDeviceEntry> AudioDeviceList();
    }
}
