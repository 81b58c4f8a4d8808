/*
 * Checks what the main frame shows at start-up, based on the files in the game folder. The version
 * label and patch notes come from GameVersion.xml, the screen settings from Game.ini, and the
 * state of the start button from Game.exe. Each missing file adds its own error text to
 * game.Dialogs, and the asserts fix both the texts and their order.
 */
namespace GameUpdater.Tests
{
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    public class StartTests
    {
        [Fact]
        public void StartShowsVersionAndPatchNotesAndWarnsOnceWithoutExe()
        {
            using (Launcher game = new Launcher())
            {
                game.Write("GameVersion.xml", Launcher.Version("1.1", "Nová mapa", "Opravy"));
                game.Write("Game.ini", Launcher.Ini);
                game.Start();
                game.WaitForCheck();

                Assert.Equal("Verze: 1.1", Launcher.Field<Label>(game.Frame, "versionLabel").Text);
                // The list holds a header line ending in a newline, then each note in the order
                // given.
                Assert.Equal(new[] { "Patch Notes verze 1.1\n", "Nová mapa", "Opravy" }, Launcher.Field<ListBox>(game.Frame, "updateNewsListBox").Items.Cast<string>());
                // With no Game.exe the start button stays disabled, and the missing-exe error
                // appears just once.
                Assert.False(game.Frame.buttonStartGame.Enabled);
                Assert.Equal("Hra je aktuální", game.CheckLabel);
                Assert.Equal(new[] { "CHYBA! Game.exe nenalezen!" }, game.Dialogs);
            }
        }

        [Fact]
        public void StartWithoutVersionFileOrIniShowsUnknownVersionAndDisablesChangelogAndScreenSettings()
        {
            // Answer No declines the update offer that follows the ini error.
            using (Launcher game = new Launcher { Answer = DialogResult.No })
            {
                game.AddGameExe();
                game.Start();
                game.WaitForCheck();

                Assert.Equal("Verze neznámá", Launcher.Field<Label>(game.Frame, "versionLabel").Text);
                Assert.False(Launcher.Field<Button>(game.Frame, "showChangeLogButton").Enabled);
                Assert.False(Launcher.Field<Settings>(game.Frame, "settingsWindow").screenSettingsPanel.Enabled);
                Assert.True(game.Frame.buttonStartGame.Enabled);
                Assert.Equal(new[] { "CHYBA! Game.ini nenalezen!", "Dostupná aktualizace" }, game.Dialogs);
            }
        }

        [Fact]
        public void ClosingTheMainWindowEndsTheProgram()
        {
            using (Launcher game = new Launcher())
            {
                game.StartInstalled();
                Settings settings = Launcher.Field<Settings>(game.Frame, "settingsWindow");
                // Showing the settings window first proves that closing the main frame also
                // disposes an open child window.
                settings.Show();

                game.Frame.Close();

                Assert.True(game.Frame.IsDisposed);
                Assert.True(settings.IsDisposed);
            }
        }
    }
}
