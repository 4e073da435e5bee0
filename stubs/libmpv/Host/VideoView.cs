// Stand-in for the outside mpv wrapper library: the video surface, a plain element that forwards
// its mouse, key and drop events.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using libmpv.Host.Types;
using libmpv.Player;

namespace libmpv.Host
{
    public class VideoView : Border
    {
        public VideoView()
        {
            Background = Brushes.Black;
            Focusable = true;
            AllowDrop = true;
        }

        public IMpvPlayer Player { get; set; }

        public event MouseButtonEventHandler VideoMouseDown;
        public event MouseButtonEventHandler VideoMouseUp;
        public event MouseEventHandler VideoMouseMove;
        public event MouseEventHandler VideoMouseLeave;
        public event EventHandler<MouseWheelDeltaEventArgs> VideoMouseWheel;
        public event KeyEventHandler VideoPreviewKeyDown;
        public event DragEventHandler VideoDragDrop;

        protected override void OnMouseDown(MouseButtonEventArgs e) { base.OnMouseDown(e); VideoMouseDown?.Invoke(this, e); }

        protected override void OnMouseUp(MouseButtonEventArgs e) { base.OnMouseUp(e); VideoMouseUp?.Invoke(this, e); }

        protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); VideoMouseMove?.Invoke(this, e); }

        protected override void OnMouseLeave(MouseEventArgs e) { base.OnMouseLeave(e); VideoMouseLeave?.Invoke(this, e); }

        protected override void OnMouseWheel(MouseWheelEventArgs e) { base.OnMouseWheel(e); VideoMouseWheel?.Invoke(this, new MouseWheelDeltaEventArgs(e.Delta)); }

        protected override void OnPreviewKeyDown(KeyEventArgs e) { base.OnPreviewKeyDown(e); VideoPreviewKeyDown?.Invoke(this, e); }

        // The surface takes the drop itself, so it does not reach the page's own Drop handler too.
        protected override void OnDrop(DragEventArgs e) { base.OnDrop(e); VideoDragDrop?.Invoke(this, e); e.Handled = true; }
    }
}
