// Stand-in for the outside mpv wrapper library: its open-file dialog, handing on to WPF's own.
using System.Windows;
using Microsoft.Win32;

namespace libmpv.VistaDialog
{
    public class VistaOpenFileDialog
    {
        private readonly OpenFileDialog dialog = new OpenFileDialog();

        public bool Multiselect { get => dialog.Multiselect; set => dialog.Multiselect = value; }
        public string Title { get => dialog.Title; set => dialog.Title = value; }
        public bool RestoreDirectory { get => dialog.RestoreDirectory; set => dialog.RestoreDirectory = value; }
        public string Filter { get => dialog.Filter; set => dialog.Filter = value; }
        public string FileName { get => dialog.FileName; set => dialog.FileName = value; }

        public bool? ShowDialog(Window owner) => dialog.ShowDialog(owner);
    }
}
