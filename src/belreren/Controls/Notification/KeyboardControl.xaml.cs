using System.Collections.Generic;
using System.Windows.Controls;

namespace belreren.Controls.Notification
{
    /// <summary>
    /// Lists the player page's keyboard shortcuts.
    /// </summary>
    public partial class KeyboardControl : UserControl
    {
        /// <summary>
        /// Key is the label shown and Value the action; entries are listed in this order. The array
        /// is built once and shared by every instance. The list holds only text, and nothing in
        /// this control reads key presses.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<string, string>> Shortcuts { get; } = new[]
        {
            Pair("Ctrl+O", "Open a file"),
            Pair("Ctrl+U", "Open the URL in the clipboard"),
            Pair("Ctrl+C", "Copy the stream URL"),
            Pair("Ctrl+A", "Next aspect ratio"),
            Pair("Ctrl+S", "Load a subtitle file"),
            Pair("Ctrl+D", "Subtitle download panel"),
            Pair("Ctrl+K", "Show or hide this list"),
            Pair("Ctrl+B", "Close the player"),
            Pair("Ctrl+ + / Ctrl+ -", "Subtitle size"),
            Pair("Ctrl+Up / Down", "Subtitle position"),
            Pair("Ctrl+. / Ctrl+,", "Subtitle delay"),
            Pair("Space", "Play or pause"),
            Pair("Enter", "Play the selected entry"),
            Pair("S", "Stop"),
            Pair("Up / PgUp", "Previous entry"),
            Pair("Down / PgDn", "Next entry"),
            Pair("Right / Left", "Seek 5 s forward or back"),
            Pair("+ / -", "Volume"),
            Pair("M", "Mute"),
            Pair("F", "Fullscreen"),
            Pair("P", "Borderless window"),
            Pair("Esc", "Leave fullscreen"),
            Pair("L", "Show or hide the playlist"),
            Pair("Backspace", "Back to the category list"),
            Pair("A", "Account info"),
            Pair("I", "Media info"),
            Pair("C", "Digital clock"),
            Pair("D", "Deinterlace"),
            Pair("T", "Snapshot"),
            Pair("1 / 2", "Contrast up or down"),
            Pair("3 / 4", "Brightness up or down"),
            Pair("5 / 6", "Saturation up or down"),
            Pair("R", "Reset the picture"),
            Pair(". / ,", "Next or previous subtitle line"),
            Pair("/", "Reset the subtitle delay"),
        };

        public KeyboardControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Used by the static initializer above, so it must stay static.
        /// </summary>
        private static KeyValuePair<string, string> Pair(string key, string text) => new KeyValuePair<string, string>(key, text);
    }
}
