using System.Windows;

namespace belreren.Helpers
{
    /// <summary>
    /// Finishes a shutdown that was asked for while the player page was open.
    /// </summary>
    public static class ApplicationShutdown
    {
        /// <summary>
        /// Set by the main window when it is asked to close while the player is showing.
        /// </summary>
        public static bool Requested { get; set; }

        /// <summary>
        /// Called once the player page is gone; shuts the application down if that was requested.
        /// </summary>
        public static void Run()
        {
            if (Requested)
                Application.Current?.Shutdown();
        }
    }
}
