using System;

namespace belreren.Controls.Subtitles
{
    /// <summary>
    /// Carries the path of a subtitle file that was downloaded or picked.
    /// </summary>
    public class DownloadedSubEventArgs : EventArgs
    {
        public DownloadedSubEventArgs(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }
}
