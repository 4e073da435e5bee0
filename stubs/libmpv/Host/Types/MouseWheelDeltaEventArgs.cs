// Stand-in for the outside mpv wrapper library: the wheel event data of its video surface.
using System;

namespace libmpv.Host.Types
{
    public class MouseWheelDeltaEventArgs : EventArgs
    {
        public MouseWheelDeltaEventArgs(int delta) => Delta = delta;

        public int Delta { get; }
    }
}
