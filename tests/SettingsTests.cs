/*
 * Checks that settings reach disk as soon as a property changes and keep their UniqueId across
 * loads. It also checks that the update check flags an update only when the published version is
 * newer, and that it then raises ToggleMainForm and sets "u" in status.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MediaMonkey_Remote_Library.Settings;
using Xunit;

namespace MediaMonkey_Remote_Library.Tests
{
    [Collection("server")]
    public class SettingsTests
    {
        private readonly ServerFixture _server;

        public SettingsTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void SettingsAreSavedOnChangeAndKeepTheirUniqueId()
        {
            // Setting a property on one loaded instance is enough for a second Load to see it,
            // with no explicit save call.
            var first = Config.Load();
            first.MediaMonkeyParameters = "/NoSplash";

            var second = Config.Load();
            Assert.Equal("/NoSplash", second.MediaMonkeyParameters);
            // The port is the one the fixture wrote into settings.json.
            Assert.Equal(_server.Port, second.Port);
            Assert.False(string.IsNullOrEmpty(second.UniqueId));
            Assert.Equal(first.UniqueId, second.UniqueId);
        }

        [Fact]
        public async Task UpdateCheckOffersOnlyANewerVersion()
        {
            var server = MMRS.Instance;
            bool? shown = null;
            Action<bool?> onToggle = p => shown = p;
            server.ToggleMainForm += onToggle;
            var file = Path.Combine(_server.Folder, "update.xml");
            // The update URL is a file URI, so the check reads its XML from this local file.
            server.Settings.UpdateUrl = new Uri(file).AbsoluteUri;
            try
            {
                // The first check runs before the file exists, and the test only requires that it
                // completes.
                await server.RunUpdateCheckAsync(false);
                // Version 0.1 is not newer, so no update is flagged and ToggleMainForm is never
                // raised, leaving shown null.
                File.WriteAllText(file, "<update><version>0.1</version><url>http://old.invalid/setup.exe</url></update>");
                await server.RunUpdateCheckAsync(false);
                Assert.False(server.UpdateAvailable);
                Assert.Null(shown);

                // Version 99.0 is newer: the installer URL is kept, the main form is asked to show
                // (true) and status reports "u" as 1.
                File.WriteAllText(file, "<update><version>99.0</version><url>http://new.invalid/setup.exe</url></update>");
                await server.RunUpdateCheckAsync(false);
                Assert.True(server.UpdateAvailable);
                Assert.Equal("http://new.invalid/setup.exe", server.UpdateInformation.InstallerUrl);
                Assert.True(shown);
                Assert.Equal(1, (int)_server.Status()["u"]);
            }
            finally
            {
                // Unsubscribing keeps this test's handler off the shared server's event.
                server.ToggleMainForm -= onToggle;
            }
        }
    }
}
