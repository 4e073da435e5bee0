// Stand-in for the outside mpv wrapper library: a plain player that keeps what it is given,
// tracks its own state and raises its events, but decodes and shows nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using libmpv.Host.Types;
using libmpv.Player.AudioDevice;
using libmpv.Player.Keepopen;

namespace libmpv.Player
{
    public class MpvErrorEventArgs : EventArgs
    {
        public MpvErrorEventArgs(string message) => Message = message;

        public string Message { get; }
    }

    /// <summary>Raw property access; values are only kept.</summary>
    public class MpvApi
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public void SetPropertyString(string name, string value) => properties[name] = value;
    }

    public class MpvPlayer : IMpvPlayer
    {
        public event EventHandler MediaLoaded;
        public event EventHandler MediaPaused;
        public event EventHandler MediaResumed;
        // An engine raises this at the end of the media; nothing plays here, so it never comes.
        public event EventHandler MediaFinished { add { } remove { } }
        public event EventHandler<MpvErrorEventArgs> MediaError;

        public MpvApi Api { get; } = new MpvApi();
        public bool Loop { get; set; }
        public bool AutoPlay { get; set; }
        public KeepOpen KeepOpen { get; set; }
        public int Volume { get; set; } = 100;
        public bool IsMuted { get; set; }
        public long Contrast { get; set; }
        public long Brightness { get; set; }
        public long Saturation { get; set; }
        public long Hue { get; set; }
        public string AudioDevice { get; set; } = "auto";
        public string AudioTrack { get; set; }
        public string VideoTrack { get; set; }
        public string SubtitleTrack { get; set; }
        public int SubFontSize { get; set; } = 55;
        public int SubPos { get; set; } = 100;
        public double SubDelay { get; set; }
        public int SubSeek { get; set; }
        public string AspectRatio { get; set; }
        public bool IsDeinterlace { get; set; }
        public long OsdFontSize { get; set; }
        public string OsdColor { get; set; }
        public long OsdBorderSize { get; set; }
        public string OsdBorderColor { get; set; }
        public string HeaderFields { get; set; }
        public string Referrer { get; set; }
        public string UserAgent { get; set; }
        public int NetworkTimeout { get; set; }
        public string HttpProxy { get; set; }
        public double Position { get; set; }
        public double Duration { get; private set; }
        public string MediaTitle { get; private set; } = string.Empty;
        public string CurrentUrl { get; private set; } = string.Empty;
        public bool IsPlaying { get; private set; }
        public bool IsMediaLoaded { get; private set; }
        public bool IsPausedForCache { get; private set; }
        public bool IsRecording { get; private set; }
        public bool IsAddedSub { get; private set; }

        // Nothing is decoded, so no media ever reports tracks.
        public Dictionary<TrackType, Dictionary<string, string>> TrackList { get; } = new Dictionary<TrackType, Dictionary<string, string>>();

        public void Load(string url, string title, bool replace)
        {
            Stop();
            // A local file that is not there fails the way the engine reports an unreadable file.
            if (Path.IsPathRooted(url) && !url.Contains("://") && !File.Exists(url))
            {
                MediaError?.Invoke(this, new MpvErrorEventArgs("Failed to open " + url));
                return;
            }
            CurrentUrl = url;
            MediaTitle = string.IsNullOrEmpty(title) ? Path.GetFileName(url) : title;
            IsMediaLoaded = true;
            IsPlaying = AutoPlay;
            MediaLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Resume()
        {
            if (!IsMediaLoaded) return;
            IsPlaying = true;
            MediaResumed?.Invoke(this, EventArgs.Empty);
        }

        public void Pause()
        {
            if (!IsMediaLoaded) return;
            IsPlaying = false;
            MediaPaused?.Invoke(this, EventArgs.Empty);
        }

        // A stop asked for by the program is not an end of media, so MediaFinished is not raised.
        public void Stop()
        {
            StopRecording();
            IsPlaying = IsMediaLoaded = IsAddedSub = false;
            Position = Duration = 0;
            CurrentUrl = MediaTitle = string.Empty;
        }

        /// <summary>
        /// Here a seek only moves Position, with nothing waited on, so the returned task is already
        /// complete. Position is kept at 0 or more but has no upper limit, because Duration stays
        /// 0.
        /// </summary>
        public Task SeekAsync(double seconds, bool backward)
        {
            if (IsMediaLoaded)
                Position = Math.Max(0, Position + (backward ? -seconds : seconds));
            return Task.CompletedTask;
        }

        public void StartRecording(string path) => IsRecording = IsMediaLoaded;

        public void StopRecording() => IsRecording = false;

        public void AddSubtitle(string path) => IsAddedSub = IsMediaLoaded;

        public void RemoveSubtitle() => IsAddedSub = false;

        // No frame exists to save.
        public void TakeSnapshot(string path) { }

        /// <summary>
        /// ShowInfo, ShowText, LoadConfig and LoadScripts do nothing here. No on-screen text is
        /// shown, and the given config and script paths are never read.
        /// </summary>
        public void ShowInfo() { }

        public void ShowText(string text, string title) { }

        public void LoadConfig(string path) { }

        public void LoadScripts(string path) { }

        /// <summary>
        /// This returns a fixed list of one entry. mpv's own audio-device-list starts with this
        /// same auto entry and then lists the system's real output devices after it.
        /// </summary>
        public List<AudioDeviceEntry> AudioDeviceList() =>
            new List<AudioDeviceEntry> { new AudioDeviceEntry { name = "auto", description = "Autoselect device" } };
    }
}
