/*
 * Checks that the game executable and its ini sit in the working directory, drives the launcher's
 * start button and settings panel from that, and reads and rewrites ini keys for window size,
 * fullscreen and the update opt-out. verifyCoreGameIntegrity is the entry sequence: the exe check
 * gates the ini check, and the ini result enables the screen panel and loads the update opt-out
 * state. Every file path is built from Directory.GetCurrentDirectory, so results depend on the
 * process working directory, not on where the launcher lives. Ini edits are whole-file read,
 * textual replace and write, with no ini parser.
 */
namespace GameUpdater
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Microsoft.Win32;

    /// <summary>
    /// Class for checking necessities for when the game is starting.
    /// </summary>
    public class GameSystem
    {
        /// <summary>
        /// Owning form: its start button is enabled or disabled here, its Owner parents every
        /// dialog, and its update handler and RTP link are called back.
        /// </summary>
        private MainFrame main;

        private Settings settings;
        private ToolTip toolTip;

        /// <summary>
        /// Recomputed on each checkRTP call and only read by startGame right after that call.
        /// </summary>
        private bool RTPAvailable;
        private string gameExeName;
        private string gameIniName;

        /// <summary>
        /// GameAvailable and IniAvailable are set only by checkGameDirectory and checkIni; the
        /// other methods use them as guards, so those checks must run before the ini is read or
        /// written.
        /// </summary>
        public bool GameAvailable { get; private set; }

        public bool IniAvailable { get; private set; }

        /// <summary>
        /// Mirrors the ini NoUpdate key; the main form reads it to choose between a normal update
        /// check and an integrity check.
        /// </summary>
        public bool NoUpdate { get; private set; }

        /// <summary>
        /// Shared by the exe and ini checks, so one instance shows at most one missing-file dialog,
        /// even across repeated verifications.
        /// </summary>
        private bool firstWarning = true;

        public GameSystem(MainFrame main, Settings settings)
        {
            this.main = main;
            this.settings = settings;
            this.GameAvailable = false;
            this.IniAvailable = false;
            this.NoUpdate = false;
            this.toolTip = new ToolTip();
            // Both names are built once from the static game name, so changing that name later
            // does not affect this instance.
            this.gameExeName = MainFrame.gameName + ".exe";
            this.gameIniName = MainFrame.gameName + ".ini";
        }

        /// <summary>
        /// The ini check runs only when the exe exists, so with no exe IniAvailable keeps its
        /// previous value (false on a new instance) and that value decides the panel state.
        /// </summary>
        internal void verifyCoreGameIntegrity()
        {
            this.checkGameDirectory();

            if (this.GameAvailable)
            {
                this.checkIni();
            }

            if (this.IniAvailable)
            {
                this.settings.screenSettingsPanel.Enabled = true;
                this.initialSetScreenOptionsGUI();
            }
            else
            {
                this.settings.screenSettingsPanel.Enabled = false;
            }

            // Runs in every case, so the opt-out checkbox is disabled whenever either file is
            // missing.
            this.loadNoUpdateCheckBoxStatus();
        }

        internal void checkGameDirectory()
        {
            if (!File.Exists(Directory.GetCurrentDirectory() + "\\" + this.gameExeName))
            {
                this.main.buttonStartGame.Enabled = false;
                this.GameAvailable = false;
                // During a clean install the files were removed on purpose, so no warning appears
                // and firstWarning stays set for a later check.
                if (MainFrame.cleanInstall)
                {
                    return;
                }

                if (this.firstWarning)
                {
                    ErrorMessages.showError(ErrorType.MissingExe, this.main.Owner);
                    this.firstWarning = false;
                }
            }
            else
            {
                this.toolTip.SetToolTip(this.main.buttonStartGame, "Spustí hru Bloody Rain");
                this.GameAvailable = true;
                this.main.buttonStartGame.Enabled = true;
            }
        }

        internal void checkIni()
        {
            if (File.Exists(Directory.GetCurrentDirectory() + "\\" + this.gameIniName))
            {
                this.IniAvailable = true;
            }
            else
            {
                this.IniAvailable = false;
                // Silent during a clean install like the exe check; otherwise it uses the same
                // one-time warning, so it is skipped if the exe warning was already shown.
                if (!MainFrame.cleanInstall && this.firstWarning)
                {
                    ErrorMessages.showError(ErrorType.MissingIni, this.main.Owner);
                    this.firstWarning = false;
                }
            }
        }

        /// <summary>
        /// Sets RTPAvailable when any of three tests passes, tried in order: a registry key under
        /// the current user's Software hive, an empty RTP entry in the ini, or a specific image
        /// under the Graphics folder. With no ini it returns at once and the earlier value stays.
        /// </summary>
        internal void checkRTP()
        {
            if (!this.IniAvailable)
            {
                return;
            }

            // Read before the registry lookup, although only the second test uses the text.
            string iniConfig = File.ReadAllText(Directory.GetCurrentDirectory() + "\\" + this.gameIniName);
            this.RTPAvailable = false;

            // OpenSubKey returns null when the key is absent; when one is found, the using block
            // disposes it.
            using (RegistryKey startKey = Registry.CurrentUser.OpenSubKey("Software\\Enterbrain\\RGSS3"))
            {
                if (startKey != null)
                {
                    this.RTPAvailable = true;
                    return;
                }
            }

            // Matches the key followed directly by a carriage return, meaning an empty value in a
            // file with Windows line endings; with bare LF endings this test never matches.
            if (iniConfig.Contains("RTP=\r"))
            {
                this.RTPAvailable = true;
                return;
            }

            if (File.Exists(Directory.GetCurrentDirectory() + "\\Graphics\\Titles2\\Fire.png"))
            {
                this.RTPAvailable = true;
            }
        }

        /// <summary>
        /// Returns true only when the game is running and the user declines to end it; answering
        /// Yes kills every matching process and returns false so the launch can continue.
        /// </summary>
        private bool checkRunningProcess()
        {
            if (Process.GetProcessesByName(MainFrame.gameName).Length > 0)
            {
                Console.WriteLine("Game.exe is running");
                if (ErrorMessages.showError(ErrorType.GameIsRunning, this.main.Owner) == DialogResult.Yes)
                {
                    killGameProcess();
                    return false;
                }

                return true;
            }

            return false;
        }

        internal static void killGameProcess()
        {
            // ProcessName carries no .exe suffix, so the bare game name is compared; each match is
            // killed without waiting for it to exit.
            var proclist = Process.GetProcesses().Where(pr => pr.ProcessName == MainFrame.gameName);

            foreach (Process process in proclist)
            {
                process.Kill();
            }
        }

        /// <summary>
        /// Launches only when both files exist and no game instance is left running. If
        /// RTPAvailable is false the user is offered a download: Yes opens the link and keeps the
        /// launcher open, while any other answer, or no prompt at all, starts the game. The else
        /// branch is also reached when the user chooses not to end a running game.
        /// </summary>
        public void startGame()
        {
            if (this.GameAvailable && this.IniAvailable && !this.checkRunningProcess())
            {
                DialogResult answer = DialogResult.None;
                this.checkRTP();
                if (!this.RTPAvailable)
                {
                    answer = ErrorMessages.showError(ErrorType.RTPOfferDownload, this.main.Owner);
                }

                if (answer == DialogResult.Yes)
                {
                    Process.Start(this.main.getRTPUrl());
                }
                else
                {
                    try
                    {
                        Process.Start(this.gameExeName);
                        // The launcher exits right after starting the game, and also after a
                        // failed start once the error has been shown.
                        Application.Exit();
                    }
                    catch (Exception ex)
                    {
                        ErrorMessages.showError(ex.ToString(), ErrorType.System, this.main.Owner);
                        Application.Exit();
                    }
                }
            }
            else
            {
                ErrorMessages.showError(ErrorType.MissingReqFiles, this.main.Owner);
            }
        }

        /// <summary>
        /// sender is a radio button name matched through nameof, so renaming a control keeps the
        /// cases in step. Small maps to 1, mid to 2 and large to 0, and every
        /// WindowedRatio=&lt;digits&gt; occurrence is replaced. An unknown name, or a file without
        /// the key, still rewrites the file unchanged.
        /// </summary>
        internal void changeScreenSize(string sender)
        {
            string iniConfig = File.ReadAllText(this.getCurrentIniDirectory());
            Regex scrSizeRegex = new Regex("WindowedRatio=\\d+");

            switch (sender)
            {
                case nameof(this.settings.smallScrRadioButton):
                    iniConfig = scrSizeRegex.Replace(iniConfig, "WindowedRatio=1");
                    break;
                case nameof(this.settings.midScrRadioButton):
                    iniConfig = scrSizeRegex.Replace(iniConfig, "WindowedRatio=2");
                    break;
                case nameof(this.settings.largeScrRadioButton):
                    iniConfig = scrSizeRegex.Replace(iniConfig, "WindowedRatio=0");
                    break;
                default:
                    break;
            }

            File.WriteAllText(this.getCurrentIniDirectory(), iniConfig);
        }

        /// <summary>
        /// Plain replace of every exact occurrence; a Fullscreen key holding any other value is
        /// left as it is.
        /// </summary>
        internal void changeFullscreenOpt(bool fullscreen)
        {
            string iniConfig = File.ReadAllText(this.getCurrentIniDirectory());

            if (fullscreen)
            {
                iniConfig = iniConfig.Replace("Fullscreen=0", "Fullscreen=1");
            }
            else
            {
                iniConfig = iniConfig.Replace("Fullscreen=1", "Fullscreen=0");
            }

            File.WriteAllText(this.getCurrentIniDirectory(), iniConfig);
        }

        /// <summary>
        /// Reverse of the changeScreenSize mapping: 0 selects large, 1 small, and anything else,
        /// including 2 or no key, mid. This method only ever checks the fullscreen box and never
        /// clears it.
        /// </summary>
        internal void initialSetScreenOptionsGUI()
        {
            if (!this.IniAvailable)
            {
                return;
            }

            string iniConfig = File.ReadAllText(this.getCurrentIniDirectory());
            if (iniConfig.Contains("WindowedRatio=0"))
            {
                this.settings.largeScrRadioButton.Select();
            }
            else if (iniConfig.Contains("WindowedRatio=1"))
            {
                this.settings.smallScrRadioButton.Select();
            }
            else
            {
                this.settings.midScrRadioButton.Select();
            }

            if (iniConfig.Contains("Fullscreen=1"))
            {
                this.settings.fullscreenCheckBox.Checked = true;
            }
        }

        /// <summary>
        /// Both files must exist; otherwise the box is disabled and NoUpdate reset to false, so the
        /// main form runs its normal update check.
        /// </summary>
        internal void loadNoUpdateCheckBoxStatus()
        {
            if (!this.IniAvailable || !this.GameAvailable)
            {
                this.settings.noUpdateCheckBox.Enabled = false;
                this.NoUpdate = false;
                return;
            }

            this.settings.noUpdateCheckBox.Enabled = true;
            string iniConfig = File.ReadAllText(this.getCurrentIniDirectory());
            // Any text containing NoUpdate=1 turns the opt-out on; a missing key leaves updates
            // on.
            this.NoUpdate = iniConfig.Contains("NoUpdate=1");
            if (this.NoUpdate)
            {
                this.settings.noUpdateCheckBox.Checked = true;
            }
        }

        /// <summary>
        /// Makes sure a NoUpdate key exists, then sets every NoUpdate=&lt;digits&gt; occurrence to
        /// the new value.
        /// </summary>
        private void writeNoUpdateCheckBoxStatus(bool stat)
        {
            if (!this.IniAvailable)
            {
                return;
            }

            string iniConfig = File.ReadAllText(this.getCurrentIniDirectory());
            if (!iniConfig.Contains("NoUpdate="))
            {
                // Appends a [Launcher] section holding NoUpdate=0, adding a line break first only
                // when the text does not already end in a newline, so the header starts its own
                // line; the regex below then writes the real value.
                iniConfig += (iniConfig.EndsWith("\n") ? string.Empty : Environment.NewLine) + "[Launcher]" + Environment.NewLine + "NoUpdate=0";
            }

            Regex regNoUpdData = new Regex(@"NoUpdate=\d+");

            if (stat)
            {
                iniConfig = regNoUpdData.Replace(iniConfig, "NoUpdate=1");
            }
            else
            {
                iniConfig = regNoUpdData.Replace(iniConfig, "NoUpdate=0");
            }

            File.WriteAllText(this.getCurrentIniDirectory(), iniConfig);
        }

        /// <summary>
        /// The update click handler runs before NoUpdate is overwritten, so it sees the old value:
        /// unchecking the box while updates were off takes its branch that starts a fresh update
        /// check. Only after that are the field and the ini updated.
        /// </summary>
        internal void setNoUpdateCheckBoxStatus(bool stat)
        {
            if (!stat)
            {
                this.main.updateButton_Click(null, null);
            }

            this.NoUpdate = stat;
            this.writeNoUpdateCheckBoxStatus(stat);
        }

        /// <summary>
        /// Returns the full ini file path in the working directory; every ini read and write here
        /// goes through it.
        /// </summary>
        public string getCurrentIniDirectory()
        {
            return Directory.GetCurrentDirectory() + "\\" + this.gameIniName;
        }
    }
}
