/*
 * Tests the settings window opened from the main frame's gear. Each test starts a Launcher,
 * changes the window's controls directly and re-reads Game.ini after every change, so each write
 * must reach the file at once. The second test disposes the frame and starts again to check that
 * the stored NoUpdate flag governs the next start's update check.
 */
namespace GameUpdater.Tests
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using Xunit;

    public class SettingsTests
    {
        /// <summary>
        /// Reads the whole file on each call, so every assert sees the file as it stands right
        /// after the preceding control change.
        /// </summary>
        private static string ReadIni(Launcher game)
        {
            return File.ReadAllText(Path.Combine(game.Folder, "Game.ini"));
        }

        [Fact]
        public void GearTogglesSettingsThatShowAndWriteTheIni()
        {
            using (Launcher game = new Launcher())
            {
                game.StartInstalled("[Game]\r\nRTP=\r\nFullscreen=1\r\nWindowedRatio=0\r\n");
                Settings settings = Launcher.Field<Settings>(game.Frame, "settingsWindow");
                // The gear handler is private, so it is fetched by reflection and invoked with a
                // null sender.
                MethodInfo gearClick = typeof(MainFrame).GetMethod("settingsGear_Click", BindingFlags.Instance | BindingFlags.NonPublic);

                Assert.True(settings.largeScrRadioButton.Checked);
                Assert.True(settings.fullscreenCheckBox.Checked);
                gearClick.Invoke(game.Frame, new object[] { null, EventArgs.Empty });
                Assert.True(settings.Visible);

                // The radio buttons map to WindowedRatio values: small 1, mid 2, large 0. This
                // order makes every write differ from the one before it.
                settings.smallScrRadioButton.Checked = true;
                Assert.Contains("WindowedRatio=1", ReadIni(game));
                settings.midScrRadioButton.Checked = true;
                Assert.Contains("WindowedRatio=2", ReadIni(game));
                settings.largeScrRadioButton.Checked = true;
                Assert.Contains("WindowedRatio=0", ReadIni(game));
                settings.fullscreenCheckBox.Checked = false;
                Assert.Contains("Fullscreen=0", ReadIni(game));

                // After Close, clicking the gear again must show this same instance.
                settings.Close();
                Assert.False(settings.Visible);
                gearClick.Invoke(game.Frame, new object[] { null, EventArgs.Empty });
                Assert.True(settings.Visible);
            }
        }

        [Fact]
        public void UpdatesOffSkipsTheCheckAtTheNextStartAndOnRunsItAgain()
        {
            using (Launcher game = new Launcher())
            {
                game.StartInstalled();

                Launcher.Field<Settings>(game.Frame, "settingsWindow").noUpdateCheckBox.Checked = true;
                Assert.EndsWith("[Launcher]" + Environment.NewLine + "NoUpdate=1", ReadIni(game));

                // Disposing the frame and calling Start again simulates the next program start,
                // which reads NoUpdate=1.
                game.Frame.Dispose();
                game.Start();
                game.WaitForCheck();
                Assert.Equal("Aktualizace vypnuty", game.CheckLabel);

                Launcher.Field<Settings>(game.Frame, "settingsWindow").noUpdateCheckBox.Checked = false;
                Assert.EndsWith("NoUpdate=0", ReadIni(game));
                game.WaitForCheck();
                Assert.Equal("Hra je aktuální", game.CheckLabel);
                Assert.Empty(game.Dialogs);
            }
        }
    }
}
