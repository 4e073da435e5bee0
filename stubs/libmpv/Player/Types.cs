// Stand-in for the outside mpv wrapper library: the small types its player uses.
namespace libmpv.Player.Keepopen
{
    public enum KeepOpen { Yes, No, Always }
}

namespace libmpv.Player.AudioDevice
{
    public class AudioDeviceEntry
    {
        public string name { get; set; }
        public string description { get; set; }
    }
}

namespace libmpv.Host.Types
{
    public enum TrackType { Video, Audio, Sub }
}
