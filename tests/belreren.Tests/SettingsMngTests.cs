/*
 * Checks how SettingsMng finds its storage folder and how it loads, repairs and saves the options
 * file. Each test points HOME at a new temporary folder and creates the application-data folder
 * under it, so SettingsMng reads only files the test itself writes. The Home collection runs these
 * tests one at a time, because environment variables are shared by the whole process.
 */
using System;
using System.IO;
using belreren.Config;
using Xunit;

namespace belreren.Tests
{
    [Collection("Home")]
    public class SettingsMngTests
    {
        private readonly string appData;

        public SettingsMngTests()
        {
            // This has to run before ApplicationData is read, since on Unix that path is built
            // from XDG_CONFIG_HOME or HOME.
            TestHome.Use(TestHome.NewFolder());
            // DoNotVerify returns the path even though the folder does not exist yet. The next
            // line creates it.
            appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            Directory.CreateDirectory(appData);
        }

        [Fact]
        public void FirstLoadWritesDefaultsThatReadBack()
        {
            var first = new SettingsMng();
            first.LoadConfig();
            // With no file present, LoadConfig writes one filled with defaults.
            Assert.True(File.Exists(Path.Combine(first.RoamingDir, Constants.OptionsFilename)));
            first.Instance.Volume = 35;
            first.SaveConfig();

            // A second manager built after the save must resolve the same folder and read back the
            // changed volume along with the defaults.
            var second = new SettingsMng();
            Assert.Equal(first.RoamingDir, second.RoamingDir);
            second.LoadConfig();
            Assert.Equal(Constants.Theme, second.Instance.Theme);
            Assert.Equal(750, second.Instance.Width);
            Assert.Equal(35, second.Instance.Volume);
            Assert.Equal(string.Empty, second.Instance.Pin);
        }

        [Fact]
        public void StoredOutOfRangeValuesComeBackRepaired()
        {
            var mng = new SettingsMng();
            Directory.CreateDirectory(mng.RoamingDir);
            // Each stored value tests one rule. Width 300 comes back as 750, Volume 0 as 50,
            // Contrast 150 as 0, AccountSize 10 as 140 and NetworkTimeout -1 as 60, while Height
            // 500 and Hue -20 are kept.
            File.WriteAllText(Path.Combine(mng.RoamingDir, Constants.OptionsFilename),
                "{\"Theme\":\"Light\",\"Width\":300,\"Height\":500,\"Volume\":0,\"Contrast\":150,\"Hue\":-20," +
                "\"AccountSize\":10,\"NetworkTimeout\":-1,\"PlayerUserAgent\":\"Box/1 (a; b+ c)\",\"RecordingLocation\":\"%PORTABLE%/rec\"}");
            mng.LoadConfig();
            var s = mng.Instance;
            Assert.Equal("Light", s.Theme);
            Assert.Equal(750, s.Width);
            Assert.Equal(500, s.Height);
            Assert.Equal(50, s.Volume);
            Assert.Equal(0, s.Contrast);
            Assert.Equal(-20, s.Hue);
            Assert.Equal(140, s.AccountSize);
            Assert.Equal(60, s.NetworkTimeout);
            // Semicolons and plus signs in the user agent each become an @, while spaces and
            // brackets stay.
            Assert.Equal("Box/1 (a@ b@ c)", s.PlayerUserAgent);
            // The %PORTABLE% prefix is expanded to Constants.StandardPath.
            Assert.Equal(Constants.StandardPath + "/rec", s.RecordingLocation);
            Assert.Equal(string.Empty, s.Pin);
        }

        [Fact]
        public void StoredFileWithoutThemeFallsBackToDefaults()
        {
            var mng = new SettingsMng();
            Directory.CreateDirectory(mng.RoamingDir);
            // Without a Theme the whole file is set aside: its Width 900 and Volume 80 are
            // replaced by the defaults 750 and 50.
            File.WriteAllText(Path.Combine(mng.RoamingDir, Constants.OptionsFilename), "{\"Width\":900,\"Volume\":80}");
            mng.LoadConfig();
            Assert.Equal(Constants.Theme, mng.Instance.Theme);
            Assert.Equal(750, mng.Instance.Width);
            Assert.Equal(50, mng.Instance.Volume);
        }

        [Fact]
        public void PointerFilePointsTheStorageDirectory()
        {
            var store = Path.Combine(TestHome.NewFolder(), "store");
            // The pointer file in ApplicationData names the storage folder. Backslashes are
            // doubled so that a Windows path stays valid JSON.
            File.WriteAllText(Path.Combine(appData, Constants.SettingsFile), "{\"Location\":\"" + store.Replace("\\", "\\\\") + "\"}");
            var mng = new SettingsMng();
            Assert.Equal(store, mng.RoamingDir);
            mng.LoadConfig();
            // Loading then writes the options file into the folder the pointer names.
            Assert.True(File.Exists(Path.Combine(store, Constants.OptionsFilename)));
        }

        [Fact]
        public void PointerFileWithoutLocationFallsBackAndIsRewritten()
        {
            var pointer = Path.Combine(appData, Constants.SettingsFile);
            // Given a pointer with no Location, SettingsMng chooses a folder itself and writes
            // that folder back into the pointer file.
            File.WriteAllText(pointer, "{}");
            var mng = new SettingsMng();
            Assert.False(string.IsNullOrEmpty(mng.RoamingDir));
            Assert.Contains(mng.RoamingDir, File.ReadAllText(pointer));
        }
    }
}
