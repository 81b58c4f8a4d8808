/*
 * Tests the update path: comparing the local version with the server's GameVersion.xml, the
 * dialogs for a broken or unreachable server, the download form on failure and on a fresh install,
 * the integrity check that restores altered files, and the -dev argument. Tests either start a
 * Launcher and read its Dialogs and CheckLabel, or drive XMLProcessing and DownloadForm directly.
 * Setting game.Answer before a step changes the outcome of the prompt that step raises.
 */
namespace GameUpdater.Tests
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Forms;
    using Xunit;

    public class UpdateTests
    {
        [Fact]
        public void NewerServerVersionOffersTheUpdate()
        {
            using (Launcher game = new Launcher { Answer = DialogResult.No })
            {
                // Local version 1.0 is older than the server's, so the offer appears; Answer No
                // leaves that offer as the only dialog.
                game.Write("GameVersion.xml", Launcher.Version("1.0"));
                game.Write("Game.ini", Launcher.Ini);
                game.AddGameExe();
                game.Start();
                game.WaitForCheck();

                Assert.Equal("Dostupná aktualizace", game.CheckLabel);
                Assert.Equal(new[] { "Dostupná aktualizace" }, game.Dialogs);
            }
        }

        [Fact]
        public void BrokenServerXmlAsksAndUnreachableServerGivesNoUpdate()
        {
            using (Launcher game = new Launcher())
            {
                // The truncated XML sits in the game folder, which the next lines make the server
                // location through its file URI.
                game.Write("GameVersion.xml", "<GameVersion><Version>1.");
                XMLProcessing updateObj = new XMLProcessing(new System.Version(1, 0), null);
                updateObj.setServerXMLLocation(new System.Uri(game.Folder).AbsoluteUri);

                // Before Answer is set, the broken-XML prompt returns true; with No it returns
                // false. Each call adds the same error dialog.
                Assert.True(updateObj.checkForUpdate());
                game.Answer = DialogResult.No;
                Assert.False(updateObj.checkForUpdate());

                updateObj.setServerXMLLocation("http://localhost:9");
                game.Answer = DialogResult.OK;
                // This address gives the server error and a false result even with OK as the
                // answer.
                Assert.False(updateObj.checkForUpdate());
                Assert.Equal(new[] { "Chyba serverového XML", "Chyba serverového XML", "CHYBA! Vzdálený server neodpovídá" }, game.Dialogs);
            }
        }

        [Fact]
        public void AcceptedUpdateDownloadsTheGameIntoAnEmptyFolder()
        {
            using (Launcher game = new Launcher())
            {
                game.Start();
                // An empty folder raises the missing-exe error and the update offer; two dialogs
                // plus the up-to-date label mark the download as finished.
                Launcher.WaitFor(() => game.Dialogs.Count == 2 && game.CheckLabel == "Hra je aktuální");

                Assert.Equal("Verze: 1.1", Launcher.Field<Label>(game.Frame, "versionLabel").Text);
                Assert.Equal("Map001\n", File.ReadAllText(Path.Combine(game.Folder, "Data", "Map001.rvdata2")));
                Assert.Equal(Launcher.Ini, File.ReadAllText(Path.Combine(game.Folder, "Game.ini")));
                Assert.True(File.Exists(Path.Combine(game.Folder, "Game.exe")));
                Assert.False(File.Exists(Path.Combine(game.Folder, "index.php")));
                Assert.True(game.Frame.buttonStartGame.Enabled);
                Assert.Equal(new[] { "CHYBA! Game.exe nenalezen!", "Dostupná aktualizace" }, game.Dialogs);
            }
        }

        [Fact]
        public void FailedSizeQueryOrDownloadShowsTheErrorAndClosesTheDownload()
        {
            // Path of a symlink planted in the server's update folder; the finally block removes
            // it so the folder is unchanged afterwards.
            string link = Path.Combine(Launcher.ServerFolder, "update", "Shared.ogg");
            using (Launcher game = new Launcher())
            {
                // The dev folder serves none of the update account's files over HTTP.
                Download("/updates.example/web/dev_update");
                Assert.False(File.Exists(Path.Combine(game.Folder, "GameVersion.xml")));

                // A link out of the account's folder is listed, but its size can't be queried.
                Process.Start("ln", "-s ../server.py \"" + link + "\"").WaitForExit();
                try
                {
                    Download("/updates.example/web/update");
                }
                finally
                {
                    File.Delete(link);
                }

                // Each failed download shows the server error once and closes the form, which is
                // what lets Download return.
                Assert.Equal(new[] { "CHYBA! Vzdálený server neodpovídá", "CHYBA! Vzdálený server neodpovídá" }, game.Dialogs);
            }
        }

        /// <summary>
        /// Shows a DownloadForm for the given remote path and returns once the form is no longer
        /// visible; the using block then disposes it.
        /// </summary>
        private static void Download(string url)
        {
            using (DownloadForm download = new DownloadForm("slonice.endora.cz", "<FTP_USER>", "<FTP_PASSWORD>", url, new List<string> { "GameVersion.xml", "Game.ini" }, null, null))
            {
                download.Show();
                Launcher.WaitFor(() => !download.Visible);
            }
        }

        [Fact]
        public void IntegrityCheckRestoresChangedFilesOnly()
        {
            using (Launcher game = new Launcher())
            {
                string serverExe = Path.Combine(Launcher.ServerFolder, "update", "Game.exe");
                game.Write("GameVersion.xml", Launcher.Version("1.1"));
                game.Write("Game.ini", Launcher.Ini + "; mine\r\n");
                // Game.exe is filled with x to exactly the server copy's length, and the final
                // asserts expect it left as is. Meanwhile the changed map is restored and the
                // extra ini line is kept.
                game.Write("Game.exe", new string('x', (int)new FileInfo(serverExe).Length));
                Directory.CreateDirectory(Path.Combine(game.Folder, "Data"));
                game.Write("Data/Map001.rvdata2", "changed map");
                game.Start();
                game.WaitForCheck();
                Assert.Equal("Zkontrolovat integritu dat", Launcher.Field<Button>(game.Frame, "updateButton").Text);

                // The asserts follow without waiting, so the click must finish the restore before
                // it returns.
                Launcher.Field<Button>(game.Frame, "updateButton").PerformClick();

                Assert.Equal("Map001\n", File.ReadAllText(Path.Combine(game.Folder, "Data", "Map001.rvdata2")));
                Assert.Equal(new string('x', (int)new FileInfo(serverExe).Length), File.ReadAllText(Path.Combine(game.Folder, "Game.exe")));
                Assert.Equal(Launcher.Ini + "; mine\r\n", File.ReadAllText(Path.Combine(game.Folder, "Game.ini")));
                Assert.Empty(game.Dialogs);
            }
        }

        [Fact]
        public void DevArgumentUpdatesFromTheDevFolder()
        {
            using (Launcher game = new Launcher())
            {
                // -dev takes the update from the dev folder, which holds version 1.2 and no Data
                // map.
                game.StartInstalled(Launcher.Ini, "-dev");
                Launcher.WaitFor(() => game.Dialogs.Count == 1 && game.CheckLabel == "Hra je aktuální");

                Assert.Equal("Verze: 1.2", Launcher.Field<Label>(game.Frame, "versionLabel").Text);
                Assert.False(File.Exists(Path.Combine(game.Folder, "Data", "Map001.rvdata2")));
            }
        }
    }
}
