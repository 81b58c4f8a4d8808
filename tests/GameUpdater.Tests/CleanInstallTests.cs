namespace GameUpdater.Tests
{
    using System.IO;
    using System.Windows.Forms;
    using Xunit;

    public class CleanInstallTests
    {
        /// <summary>
        /// SetLength gives the files their size without writing data, so hundreds of megabytes cost
        /// little where the file system keeps them sparse.
        /// </summary>
        private static void AddSparseFiles(Launcher game, int count, long size)
        {
            for (int i = 0; i < count; i++)
            {
                using (FileStream music = File.Create(Path.Combine(game.Folder, "Music" + i + ".ogg")))
                {
                    music.SetLength(size);
                }
            }
        }

        [Fact]
        public void CleanInstallDeletesGameFilesKeepsLauncherLibrariesAndDownloadsAnew()
        {
            using (Launcher game = new Launcher())
            {
                game.Write("Game.ini", "mine");
                game.Write("Game.exe", "old");
                game.Write("Old.rvdata2", "old");
                game.Write("MetroFramework.dll", "kept");
                game.Write("RoundedCorners.dll", "kept");
                game.Write("notes.txt", "kept");
                game.Start("-cleanInstall");
                // The wait ends once the static flag is cleared and the label reports up to date,
                // that is, once the fresh download has finished.
                Launcher.WaitFor(() => !MainFrame.cleanInstall && game.CheckLabel == "Hra je aktuální");

                Assert.False(File.Exists(Path.Combine(game.Folder, "Old.rvdata2")));
                // The user's Game.ini ("mine") is replaced by the server's.
                Assert.Equal(Launcher.Ini, File.ReadAllText(Path.Combine(game.Folder, "Game.ini")));
                Assert.Equal(new FileInfo(Path.Combine(Launcher.ServerFolder, "update", "Game.exe")).Length, new FileInfo(Path.Combine(game.Folder, "Game.exe")).Length);
                Assert.True(File.Exists(Path.Combine(game.Folder, "Data", "Map001.rvdata2")));
                // The launcher's libraries and files that are not part of the game survive the
                // clean install.
                foreach (string kept in new[] { "MetroFramework.dll", "RoundedCorners.dll", "notes.txt" })
                {
                    Assert.Equal("kept", File.ReadAllText(Path.Combine(game.Folder, kept)));
                }

                Assert.Empty(game.Dialogs);
            }
        }

        [Fact]
        public void CleanInstallAsksOrRefusesByWhatTheFolderHolds()
        {
            string[] expected = { "Varování! Žádné části hry nebyly nalezeny", "Varování! Adresář obsahuje větší množství dat", "Nastala chyba" };
            // With 0 files only the dll is present, so no game parts are found. With 1 there are 2
            // × 140 MB = 280 MB, which asks. With 2 there are 4 × 140 MB = 560 MB, which refuses
            // outright.
            for (int files = 0; files < 3; files++)
            {
                using (Launcher game = new Launcher { Answer = DialogResult.No })
                {
                    game.Write("MetroFramework.dll", "kept");
                    if (files > 0)
                    {
                        game.Write("Game.ini", "mine");
                        AddSparseFiles(game, files * 2, 140000000L);
                    }

                    new MainFrame(new[] { "-cleanInstall" }).argumentHandler();

                    // Every refusal clears the static flag, and nothing is deleted: the folder
                    // keeps 1, 4 or 6 files.
                    Assert.False(MainFrame.cleanInstall);
                    Assert.Equal(files == 0 ? 1 : 2 + files * 2, Directory.GetFiles(game.Folder).Length);
                    Assert.Equal(new[] { expected[files] }, game.Dialogs);
                }
            }
        }

        [Fact]
        public void CleanInstallLeavesFilesOverThePerFileLimitAndAsksNothingUnder250MB()
        {
            using (Launcher game = new Launcher())
            {
                game.Write("Game.ini", "mine");
                // One 200 MB file keeps the total under 250 MB, so nothing is asked. The file is
                // over the per-file limit and stays, while Game.ini is deleted.
                AddSparseFiles(game, 1, 200000000L);

                new MainFrame(new[] { "-cleanInstall" }).argumentHandler();

                Assert.True(MainFrame.cleanInstall);
                Assert.Equal(new[] { Path.Combine(game.Folder, "Music0.ogg") }, Directory.GetFiles(game.Folder));
                Assert.Empty(game.Dialogs);
                // cleanInstall is static, so it is reset here; otherwise later tests would start
                // with it set.
                MainFrame.cleanInstall = false;
            }
        }
    }
}
