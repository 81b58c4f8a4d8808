[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GameUpdater.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// A game folder as the working directory, the launcher started in it as Program starts it,
    /// and an answer to every dialog it opens, whose captions are recorded.
    /// </summary>
    internal sealed class Launcher : IDisposable
    {
        public const string Ini = "[Game]\r\nRTP=\r\nFullscreen=0\r\nWindowedRatio=2\r\n";

        public static readonly string ServerFolder = FindServerFolder();

        private readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer { Interval = 50 };
        private readonly HashSet<Form> answered = new HashSet<Form>();
        private readonly string previousDirectory = Environment.CurrentDirectory;

        public Launcher()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "launcher-test-" + Guid.NewGuid());
            Directory.CreateDirectory(this.Folder);
            Environment.CurrentDirectory = this.Folder;
            this.answerer.Tick += this.AnswerDialogs;
            this.answerer.Start();
        }

        public string Folder { get; }

        public List<string> Dialogs { get; } = new List<string>();

        /// <summary>Yes accepts UpdateAvailable; anything else declines it.</summary>
        public DialogResult Answer { get; set; } = DialogResult.Yes;

        public MainFrame Frame { get; private set; }

        public string CheckLabel => Field<Label>(this.Frame, "labelCheckUpdate").Text;

        public static string Version(string version, params string[] lines)
        {
            return "<GameVersion><Version>" + version + "</Version><Description>"
                + string.Concat(lines.Select(line => "<Line>" + line + "</Line>")) + "</Description></GameVersion>";
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public void Write(string name, string content)
        {
            File.WriteAllText(Path.Combine(this.Folder, name), content);
        }

        /// <summary>The game's player stand-in, built into the update server's folder.</summary>
        public void AddGameExe()
        {
            File.Copy(Path.Combine(ServerFolder, "update", "Game.exe"), Path.Combine(this.Folder, "Game.exe"));
        }

        public void Start(params string[] args)
        {
            this.Frame = new MainFrame(args);
            this.Frame.Show();
        }

        /// <summary>
        /// An installed game at version 1.1 (the server's) with two patch-notes lines, the ini and
        /// the player, then the launcher started and its update check ended.
        /// </summary>
        public void StartInstalled(string ini = Ini, params string[] args)
        {
            this.Write("GameVersion.xml", Version("1.1", "Nová mapa", "Opravy"));
            this.Write("Game.ini", ini);
            this.AddGameExe();
            this.Start(args);
            this.WaitForCheck();
        }

        /// <summary>The update check has ended once the update button is enabled again.</summary>
        public void WaitForCheck()
        {
            WaitFor(() => Field<Button>(this.Frame, "updateButton").Enabled);
        }

        public void Dispose()
        {
            this.answerer.Dispose();
            if (this.Frame != null)
            {
                // A check still running would find the window gone and end the application.
                Thread check = Field<Thread>(this.Frame, "checkUpdateThread");
                WaitFor(() => check == null || !check.IsAlive);
                Field<Form>(this.Frame, "settingsWindow")?.Dispose();
                this.Frame.Dispose();
            }

            // Takes up the quit message that Application.Exit leaves, which would end the next modal loop.
            Application.DoEvents();

            GameSystem.killGameProcess();
            Environment.CurrentDirectory = this.previousDirectory;
            Directory.Delete(this.Folder, true);
        }

        private static string FindServerFolder()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }

            return Path.Combine(dir, "stubs", "update-server");
        }

        private void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (!form.Visible || !this.answered.Add(form))
                {
                    continue;
                }

                if (form is UpdateAvailable)
                {
                    this.Dialogs.Add(form.Text);
                    Button button = Field<Button>(form, this.Answer == DialogResult.Yes ? "acceptButton" : "declineButton");
                    form.BeginInvoke((Action)button.PerformClick);
                }
                else if (form.GetType().Name == "MessageBoxForm")
                {
                    this.Dialogs.Add(form.Text);
                    DialogResult answer = this.Answer;
                    form.BeginInvoke((Action)(() => form.DialogResult = answer));
                }
            }
        }
    }
}
