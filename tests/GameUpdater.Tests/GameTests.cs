namespace GameUpdater.Tests
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Xunit;

    public class GameTests
    {
        [Fact]
        public void PlayEndsTheRunningGameWhenAskedAndStartsItAnew()
        {
            using (Launcher game = new Launcher())
            {
                game.StartInstalled();
                // A second copy of the game is already running when Play is clicked.
                Process running = Process.Start(Path.Combine(game.Folder, "Game.exe"));

                game.Frame.buttonStartGame.PerformClick();

                // After the second-instance warning, the old copy exits within 5 s. The only Game
                // process left is the newly started one, and the launcher closes.
                Assert.True(running.WaitForExit(5000));
                Assert.Single(Process.GetProcessesByName("Game"));
                Assert.Equal(new[] { "Varování! Snažíte se spustit druhou instanci hry!" }, game.Dialogs);
                Assert.True(game.Frame.IsDisposed);
            }
        }

        [Fact]
        public void PlayWithoutRtpOffersTheDownloadAndNoStartsTheGame()
        {
            using (Launcher game = new Launcher { Answer = DialogResult.No })
            {
                // With bare \n line ends the RTP entry is treated as missing, so the download is
                // offered. Declining still starts the game.
                game.StartInstalled(Launcher.Ini.Replace("\r\n", "\n"));

                game.Frame.buttonStartGame.PerformClick();

                Assert.Single(Process.GetProcessesByName("Game"));
                Assert.Equal(new[] { "Nastala chyba" }, game.Dialogs);
            }
        }

        [Fact]
        public void PlayWithoutIniShowsMissingFiles()
        {
            using (Launcher game = new Launcher())
            {
                game.Write("GameVersion.xml", Launcher.Version("1.1"));
                game.AddGameExe();
                game.Start();
                game.WaitForCheck();

                game.Frame.buttonStartGame.PerformClick();

                // Without Game.ini nothing starts, and both the ini error and the required-files
                // error are shown, in that order.
                Assert.Empty(Process.GetProcessesByName("Game"));
                Assert.Equal(new[] { "CHYBA! Game.ini nenalezen!", "CHYBA! Některé klíčové soubory nebyly nenalezeny!" }, game.Dialogs);
            }
        }

        [Fact]
        public void FullChangelogIsWrittenToTheTempFolder()
        {
            using (Launcher game = new Launcher())
            {
                game.StartInstalled();
                string changeLog = Path.Combine(Path.GetTempPath(), "Bloody Rain", "ChangeLog_1.1.txt");
                // The file is deleted first, so the assertion below can only read a freshly
                // written changelog.
                File.Delete(changeLog);

                // Mono cannot hand the file on to its default program, so the last call throws here.
                Assert.Throws<Win32Exception>(() => Launcher.Field<Button>(game.Frame, "showChangeLogButton").PerformClick());

                // The file is named after the installed version and holds the patch notes, one per
                // line.
                Assert.Equal(new[] { "Nová mapa", "Opravy" }, File.ReadAllLines(changeLog));
            }
        }
    }
}
