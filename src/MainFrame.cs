/*
 * Main launcher window: on first show it loads the local version, applies command-line switches,
 * builds the game checks and settings window, then forces an update after a clean install, starts
 * a background update check, or shows local patch notes when updates are off. Update checks run on
 * a worker thread and send their results back through Invoke. The download runs in a modal form
 * that receives the server login, base path and a blacklist of name fragments. After each download
 * the version, update state and game files are read again. The static gameName and cleanInstall
 * are shared with GameSystem, which reads cleanInstall to silence missing-file warnings.
 */
namespace GameUpdater
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using GameUpdater.Properties;
    using MetroFramework;
    using MetroFramework.Forms;

    /// <summary>
    /// Game launcher main frame. Simplified game updater, launcher and settings configurator.
    /// </summary>
    public class MainFrame : MetroForm
    {
        /// <summary>
        /// Base name for the game process and files; GameSystem appends .exe and .ini to it and
        /// matches running processes by it.
        /// </summary>
        public static string gameName = "Game";
        /// <summary>
        /// Set only by a confirmed -cleanInstall run and cleared once its forced update finishes.
        /// </summary>
        public static bool cleanInstall = false;

        private string ftpServerIP = "slonice.endora.cz";
        /// <summary>
        /// Both login fields are replaced by the -dev switch.
        /// </summary>
        private string ftpUserID = "<FTP_USER>";
        private string ftpPassword = "<FTP_PASSWORD>";

        /// <summary>
        /// The constructor appends update to this path, and the -dev switch rewrites that last
        /// segment.
        /// </summary>
        private string mainUrl = "/updates.example/web/";
        /// <summary>
        /// Replaced with a versioned file name in setupVersion when a local version is known.
        /// </summary>
        private string localLogPath = Path.GetTempPath() + "\\Bloody Rain\\ChangeLog.txt";
        private string RTPUrl = "http://www.rpgmakerweb.com/download/additional/run-time-packages/thankyou-rtp-vx-ace";

        private string[] startUpArgs;
        private List<string> blacklist;

        private System.Version currentVersion;
        private XMLProcessing updateObj;
        private GameSystem gameSys;
        private Settings settingsWindow;
        /// <summary>
        /// A new thread is created for each check and only the latest is kept, so it can be aborted
        /// on close.
        /// </summary>
        private Thread checkUpdateThread;

        private IContainer components;
        private Button updateButton;
        private Label labelCheckUpdate;
        internal Button buttonStartGame;
        private Label versionLabel;
        private ListBox updateNewsListBox;
        private Button showChangeLogButton;
        private PictureBox settingsGear;
        private RoundedCorners.RoundedCornerPanel roundedCornerPanel1;

        /// <summary>
        /// InitializeComponent runs first because everything after it relies on the controls. The
        /// temp subfolder for changelog files is created up front.
        /// </summary>
        public MainFrame(string[] args)
        {
            this.InitializeComponent();
            this.startUpArgs = args;
            this.mainUrl += "update";
            this.blacklist = new List<string>();
            this.blacklist.AddRange(new string[] { ".php", ".js", ".css", "Thumbs.db", "GameVersion.xml", MainFrame.gameName + ".ini" });
            if (!Directory.Exists(this.localLogPath))
            {
                Directory.CreateDirectory(Path.GetTempPath() + "\\Bloody Rain");
            }
        }

        /// <summary>
        /// Must run after updateObj exists, because it pushes the local version into it; the
        /// updater was built while currentVersion was still null. A null version disables the
        /// changelog button and the news list.
        /// </summary>
        internal void setupVersion()
        {
            this.currentVersion = XMLProcessing.loadLocalXml();
            this.updateObj.CurrentVersion = this.currentVersion;
            if (this.currentVersion != null)
            {
                this.versionLabel.Text = "Verze: " + this.currentVersion;
                // Example: local version 1.2 gives ChangeLog_1.2.txt in the launcher's temp
                // subfolder.
                this.localLogPath = $"{Path.GetTempPath()}Bloody Rain\\ChangeLog_{this.currentVersion}.txt";
                this.showChangeLogButton.Enabled = true;
                this.updateNewsListBox.Enabled = true;
            }
            else
            {
                this.versionLabel.Text = "Verze neznámá";
                this.showChangeLogButton.Enabled = false;
                this.updateNewsListBox.Enabled = false;
            }

            Console.WriteLine("Local Path: " + this.localLogPath);
        }

        /// <summary>
        /// Handles -dev and -cleanInstall; both may be given, and -dev is applied first.
        /// </summary>
        internal void argumentHandler()
        {
            if (this.startUpArgs.Length <= 0)
            {
                return;
            }

            if (this.startUpArgs.Contains("-dev"))
            {
                this.ftpUserID = "<FTP_DEV_USER>";
                this.ftpPassword = "<FTP_DEV_PASSWORD>";
                // Example: a base path ending in /web/update becomes /web/dev_update, and the
                // server XML location drops the /web/ segment and gets the http:/ prefix, whose
                // single slash joins the path's own leading slash.
                this.mainUrl = this.mainUrl.Replace("/web/update", "/web/dev_update");
                this.updateObj.setServerXMLLocation("http:/" + this.mainUrl.Replace("/web/", "/"));
            }

            if (this.startUpArgs.Contains("-cleanInstall"))
            {
                // Only files directly in the working directory whose path contains one of the
                // listed extensions. Because | binds tighter than &&, the 150,000,000-byte size
                // limit applies to every extension.
                List<string> fList = new List<string>(Directory.GetFiles(Directory.GetCurrentDirectory()));
                fList = fList.Where(gameFile => gameFile.Contains(".rv") | gameFile.Contains(".png") | gameFile.Contains(".exe")
                                                | gameFile.Contains(".ini") | gameFile.Contains(".mp3") | gameFile.Contains(".ogg") | gameFile.Contains(".dll") && new FileInfo(gameFile).Length <= 150000000L).ToList();
                // The launcher's own libraries are removed from the deletion list.
                fList.RemoveAll(x => x.Contains("RoundedCorners.dll") || x.Contains("MetroFramework.dll"));

                long sizeOfDir = 0;
                foreach (string f in fList)
                {
                    sizeOfDir += new FileInfo(f).Length;
                }

                DialogResult answer = DialogResult.Yes;

                // If the list holds no core game file, the folder is likely wrong, so the user
                // must confirm.
                var coreGameFiles = fList.FindAll(x => x.Contains(".rv") || x.Contains(MainFrame.gameName + ".ini") || x.Contains(MainFrame.gameName + ".exe"));
                // Checked in order: no core files asks for confirmation, over 500,000,000 bytes
                // refuses, and over 250,000,000 bytes asks again; smaller totals go ahead with the
                // default Yes. Example: 300,000,000 bytes of game files brings up the
                // confirmation.
                if (coreGameFiles.Count == 0)
                {
                    answer = ErrorMessages.showError(ErrorType.CleanInstallWrongDir, this.Owner);
                }
                else if (sizeOfDir > 500000000L)
                {
                    ErrorMessages.showError("V adresáři launcheru se nachází více jak 600 MB souborů. Něco je špatně.\nZkontrolujte prosím aktuální adresář. Argument -cleanInstall nebude proveden!", ErrorType.General, this.Owner);
                    answer = DialogResult.Abort;
                }
                else if (sizeOfDir > 250000000L)
                {
                    answer = ErrorMessages.showError(ErrorType.DeletingTooManyFiles, this.Owner);
                }

                // Each file is deleted on its own and any failure, such as a file in use, is
                // ignored so the rest are still removed.
                if (answer == DialogResult.Yes)
                {
                    cleanInstall = true;
                    foreach (string f in fList)
                    {
                        try
                        {
                            File.Delete(f);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: updateObj before setupVersion, argumentHandler before GameSystem is built
        /// so a confirmed clean install already silences its warnings, and the settings window and
        /// GameSystem are linked both ways before verification. Any exception is only written to
        /// the console and leaves the form partly set up.
        /// </summary>
        private void MainFrame_Shown(object sender, EventArgs e)
        {
            try
            {
                this.updateObj = new XMLProcessing(this.currentVersion, this.Owner);
                this.setupVersion();
                this.argumentHandler();

                this.settingsWindow = new Settings(this.Icon);
                this.gameSys = new GameSystem(this, this.settingsWindow);
                this.settingsWindow.GameSys = this.gameSys;
                this.settingsWindow.StartPosition = FormStartPosition.Manual;
                this.gameSys.verifyCoreGameIntegrity();
                if (this.gameSys.GameAvailable)
                {
                    this.blacklist.Add(MainFrame.gameName + ".ini");
                }

                // A clean install checks synchronously on the UI thread and goes straight to the
                // download without the update dialog; Invoke called from the UI thread runs the
                // lambda directly.
                if (cleanInstall)
                {
                    this.updateObj.checkForUpdate();
                    this.Invoke((MethodInvoker)(() =>
                    {
                        this.updateButton.Text = "Aktualizovat hru";
                        this.labelCheckUpdate.Text = "Dostupná aktualizace";
                    }));

                    this.startUpdate();
                    cleanInstall = false;
                }
                else if (!this.gameSys.NoUpdate)
                {
                    this.initializeUpdateCheck();
                }
                else
                {
                    this.labelCheckUpdate.Text = "Aktualizace vypnuty";
                    this.updateButton.Text = "Zkontrolovat integritu dat";
                    this.updateButton.Enabled = true;
                    this.setupLocalUpdateDescription();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// The network check runs off the UI thread; only the control changes and the update dialog
        /// are sent back through Invoke. If that call throws, for example because the form was
        /// closed meanwhile, the application exits.
        /// </summary>
        private void initializeUpdateCheck()
        {
            this.checkUpdateThread = new Thread(() =>
            {
                bool updateAvailable = this.updateObj.checkForUpdate();
                try
                {
                    this.Invoke((MethodInvoker)(() =>
                    {
                        if (updateAvailable)
                        {
                            this.updateButton.Text = "Aktualizovat hru";
                            this.labelCheckUpdate.Text = "Dostupná aktualizace";
                            UpdateAvailable upDialog = new UpdateAvailable(this, this.updateObj, this.currentVersion, this.Icon);
                            upDialog.ShowDialog();
                        }
                        else
                        {
                            this.labelCheckUpdate.Text = "Hra je aktuální";
                            this.updateButton.Text = "Zkontrolovat integritu dat";
                        }

                        // Runs in both cases, so the news list always shows the local notes after
                        // a check.
                        this.setupLocalUpdateDescription();
                        this.updateButton.Enabled = true;
                    }));
                }
                catch
                {
                    Application.Exit();
                }
            });

            this.checkUpdateThread.Start();
        }

        /// <summary>
        /// Adds a header line with the local version, then one list item per line of the local
        /// update description.
        /// </summary>
        private void setupLocalUpdateDescription()
        {
            this.updateNewsListBox.Items.Clear();
            this.updateNewsListBox.Items.Add("Patch Notes verze " + this.currentVersion + "\n");
            foreach (string s in this.updateObj.getLocalUpdateDescription())
            {
                this.updateNewsListBox.Items.Add(s);
            }
        }

        /// <summary>
        /// With updates on, a server version equal to the local one makes the button an integrity
        /// check that downloads directly; otherwise the update dialog opens. With updates off it
        /// starts a new background check, and the button stays disabled until that check returns.
        /// </summary>
        internal void updateButton_Click(object sender, EventArgs e)
        {
            if (!this.gameSys.NoUpdate)
            {
                // Version's == compares values and is also true when both versions are null.
                if (this.currentVersion == this.updateObj.ServerVersion)
                {
                    this.startUpdate();
                    return;
                }

                UpdateAvailable upDialog = new UpdateAvailable(this, this.updateObj, this.currentVersion, this.Icon);
                upDialog.ShowDialog();
            }
            else
            {
                this.updateButton.Enabled = false;
                this.labelCheckUpdate.Text = "Kontroluji integritu dat";
                this.initializeUpdateCheck();
            }
        }

        /// <summary>
        /// The form is modal, so the refresh below waits until the download ends; the version is
        /// then read again, a new check started and the game files verified again.
        /// </summary>
        internal void startUpdate()
        {
            DownloadForm download = new DownloadForm(this.ftpServerIP, this.ftpUserID, this.ftpPassword, this.mainUrl, this.blacklist, this.Icon, this.Owner);
            download.ShowDialog();

            this.updateButton.Enabled = false;
            this.labelCheckUpdate.Text = "Kontroluji integritu dat";
            this.setupVersion();
            this.initializeUpdateCheck();
            this.gameSys.verifyCoreGameIntegrity();
            this.BringToFront();
        }

        private void buttonStartGame_Click(object sender, EventArgs e)
        {
            this.gameSys.startGame();
        }

        private void MainFrame_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Only a started thread is aborted, and any exception from Abort is swallowed so
                // closing continues.
                if (this.checkUpdateThread != null && this.checkUpdateThread.ThreadState != System.Threading.ThreadState.Unstarted)
                {
                    this.checkUpdateThread.Abort();
                }
            }
            catch
            {
            }

            // Mono raises FormClosing again from inside Application.Exit, so the call is made once.
            if (e.CloseReason != CloseReason.ApplicationExitCall)
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Overwrites the versioned changelog file with the local description, then opens it with
        /// the shell's default handler.
        /// </summary>
        private void showChangeLogButton_Click(object sender, EventArgs e)
        {
            StreamWriter sw = new StreamWriter(File.Create(this.localLogPath));
            foreach (string s in this.updateObj.getLocalUpdateDescription())
            {
                sw.WriteLine(s);
            }

            sw.Close();

            Process.Start(this.localLogPath);
        }

        private void settingsGear_Click(object sender, EventArgs e)
        {
            // Places the settings window 45 pixels right of the gear icon's top-left corner on
            // screen, then toggles it between shown and hidden.
            Point loc = this.settingsGear.PointToScreen(Point.Empty);
            this.settingsWindow.Location = new Point(loc.X + 45, loc.Y);

            if (this.settingsWindow.Visible)
            {
                this.settingsWindow.Hide();
            }
            else
            {
                this.settingsWindow.Show();
            }
        }

        public string getRTPUrl()
        {
            return this.RTPUrl;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The update button starts disabled and is enabled once a check completes or when updates
        /// are off.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainFrame));
            this.updateButton = new Button();
            this.labelCheckUpdate = new Label();
            this.buttonStartGame = new Button();
            this.versionLabel = new Label();
            this.updateNewsListBox = new ListBox();
            this.showChangeLogButton = new Button();
            this.settingsGear = new PictureBox();
            this.roundedCornerPanel1 = new RoundedCorners.RoundedCornerPanel();
            ((ISupportInitialize)this.settingsGear).BeginInit();
            this.SuspendLayout();

            // updateButton
            this.updateButton.BackColor = Color.Silver;
            this.updateButton.Enabled = false;
            this.updateButton.Font = new Font("Tahoma", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.updateButton.ForeColor = Color.Green;
            this.updateButton.Location = new Point(73, 374);
            this.updateButton.Name = "updateButton";
            this.updateButton.Size = new Size(184, 71);
            this.updateButton.TabIndex = 0;
            this.updateButton.Text = "Aktualizovat hru";
            this.updateButton.UseVisualStyleBackColor = false;
            this.updateButton.Click += new EventHandler(this.updateButton_Click);

            // labelCheckUpdate
            this.labelCheckUpdate.BackColor = Color.Transparent;
            this.labelCheckUpdate.Font = new Font("Tahoma", 10F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.labelCheckUpdate.ForeColor = Color.Black;
            this.labelCheckUpdate.Location = new Point(263, 404);
            this.labelCheckUpdate.Name = "labelCheckUpdate";
            this.labelCheckUpdate.Size = new Size(196, 19);
            this.labelCheckUpdate.TabIndex = 1;
            this.labelCheckUpdate.Text = "Kontroluji aktualizaci";
            this.labelCheckUpdate.TextAlign = ContentAlignment.TopCenter;

            // buttonStartGame
            this.buttonStartGame.BackColor = Color.Silver;
            this.buttonStartGame.FlatAppearance.BorderSize = 2;
            this.buttonStartGame.Font = new Font("Tahoma", 13F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.buttonStartGame.ForeColor = Color.Black;
            this.buttonStartGame.Location = new Point(465, 374);
            this.buttonStartGame.Name = "buttonStartGame";
            this.buttonStartGame.Size = new Size(226, 71);
            this.buttonStartGame.TabIndex = 2;
            this.buttonStartGame.Text = "HRÁT";
            this.buttonStartGame.UseVisualStyleBackColor = false;
            this.buttonStartGame.Click += new EventHandler(this.buttonStartGame_Click);

            // versionLabel
            this.versionLabel.AutoSize = true;
            this.versionLabel.ForeColor = SystemColors.MenuHighlight;
            this.versionLabel.Location = new Point(42, 326);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new Size(61, 13);
            this.versionLabel.TabIndex = 3;
            this.versionLabel.Text = "Verze: 0.42";

            // updateNewsListBox
            this.updateNewsListBox.BackColor = Color.Silver;
            this.updateNewsListBox.BorderStyle = BorderStyle.None;
            this.updateNewsListBox.Font = new Font("Tahoma", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.updateNewsListBox.ForeColor = SystemColors.WindowText;
            this.updateNewsListBox.FormattingEnabled = true;
            this.updateNewsListBox.ItemHeight = 16;
            this.updateNewsListBox.Location = new Point(45, 84);
            this.updateNewsListBox.Name = "updateNewsListBox";
            this.updateNewsListBox.SelectionMode = SelectionMode.None;
            this.updateNewsListBox.Size = new Size(664, 224);
            this.updateNewsListBox.TabIndex = 5;

            // showChangeLogButton
            this.showChangeLogButton.BackColor = Color.Silver;
            this.showChangeLogButton.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.showChangeLogButton.Location = new Point(308, 326);
            this.showChangeLogButton.Name = "showChangeLogButton";
            this.showChangeLogButton.Size = new Size(133, 23);
            this.showChangeLogButton.TabIndex = 6;
            this.showChangeLogButton.Text = "Zobrazit celý changelog";
            this.showChangeLogButton.UseVisualStyleBackColor = false;
            this.showChangeLogButton.Click += new EventHandler(this.showChangeLogButton_Click);

            // settingsGear
            this.settingsGear.BackColor = Color.Transparent;
            this.settingsGear.Image = Resources.SettingsGear;
            this.settingsGear.Location = new Point(685, 33);
            this.settingsGear.Name = "settingsGear";
            this.settingsGear.Size = new Size(37, 34);
            this.settingsGear.SizeMode = PictureBoxSizeMode.StretchImage;
            this.settingsGear.TabIndex = 7;
            this.settingsGear.TabStop = false;
            this.settingsGear.Click += new EventHandler(this.settingsGear_Click);

            // roundedCornerPanel1
            this.roundedCornerPanel1.BackColor = Color.Transparent;
            this.roundedCornerPanel1.Location = new Point(29, 67);
            this.roundedCornerPanel1.Name = "roundedCornerPanel1";
            this.roundedCornerPanel1.Size = new Size(705, 267);
            this.roundedCornerPanel1.TabIndex = 8;

            // MainFrame
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackImage = Resources.BG;
            this.BackImagePadding = new Padding(0, 5, 0, 0);
            this.BackMaxSize = 750;
            this.ClientSize = new Size(745, 468);
            this.Controls.Add(this.settingsGear);
            this.Controls.Add(this.showChangeLogButton);
            this.Controls.Add(this.updateNewsListBox);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.buttonStartGame);
            this.Controls.Add(this.labelCheckUpdate);
            this.Controls.Add(this.updateButton);
            this.Controls.Add(this.roundedCornerPanel1);
            this.DisplayHeader = false;
            this.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "MainFrame";
            this.Padding = new Padding(20, 30, 20, 20);
            this.Resizable = false;
            this.Style = MetroColorStyle.Green;
            this.Text = "Bloody Rain launcher";
            this.TextAlign = MetroFormTextAlign.Center;
            this.Theme = MetroThemeStyle.Dark;
            this.FormClosing += new FormClosingEventHandler(this.MainFrame_FormClosing);
            this.Shown += new EventHandler(this.MainFrame_Shown);
            ((ISupportInitialize)this.settingsGear).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
