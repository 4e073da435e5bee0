using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace belreren.Tests
{
    /// <summary>
    /// Points HOME and the XDG folders at a temporary folder before any test runs, so no test
    /// touches the user's own settings.
    /// </summary>
    internal static class TestHome
    {
        [ModuleInitializer]
        internal static void Init() => Use(NewFolder());

        internal static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "belreren-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static string Use(string home)
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
            return home;
        }
    }
}
