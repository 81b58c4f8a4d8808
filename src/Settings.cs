namespace GameUpdater
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using MetroFramework.Forms;

    /// <summary>
    /// Settings window beside the gear. GameSystem reads and sets its controls; the user's changes
    /// are written to the game's ini through GameSys. Closing only hides it, so the gear can show
    /// the same window again.
    /// </summary>
    public class Settings : MetroForm
    {
        internal Panel screenSettingsPanel;
        internal RadioButton smallScrRadioButton;
        internal RadioButton midScrRadioButton;
        internal RadioButton largeScrRadioButton;
        internal CheckBox fullscreenCheckBox;
        internal CheckBox noUpdateCheckBox;
        private Label screenLabel;

        public Settings(Icon programIco)
        {
            this.InitializeComponent();
            if (programIco != null)
            {
                this.Icon = programIco;
            }
        }

        /// <summary>
        /// Must be set before any control's Checked changes, even when code sets it, because every
        /// handler below calls into it and writes the ini.
        /// </summary>
        public GameSystem GameSys { get; set; }

        /// <summary>
        /// All three size buttons share this handler. Unchecking a button fires it too, so only the
        /// newly checked one passes its Name on.
        /// </summary>
        private void screenRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radio = (RadioButton)sender;
            if (radio.Checked)
            {
                this.GameSys.changeScreenSize(radio.Name);
            }
        }

        private void fullscreenCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.GameSys.changeFullscreenOpt(this.fullscreenCheckBox.Checked);
        }

        private void noUpdateCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.GameSys.setNoUpdateCheckBoxStatus(this.noUpdateCheckBox.Checked);
        }

        /// <summary>
        /// Only a close by the user is turned into hiding. Other reasons, such as the application
        /// ending, still close and dispose the window.
        /// </summary>
        private void Settings_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        private void InitializeComponent()
        {
            this.screenSettingsPanel = new Panel();
            this.screenLabel = new Label();
            this.smallScrRadioButton = new RadioButton();
            this.midScrRadioButton = new RadioButton();
            this.largeScrRadioButton = new RadioButton();
            this.fullscreenCheckBox = new CheckBox();
            this.noUpdateCheckBox = new CheckBox();
            this.screenSettingsPanel.SuspendLayout();
            this.SuspendLayout();

            // screenSettingsPanel
            this.screenSettingsPanel.Controls.Add(this.screenLabel);
            this.screenSettingsPanel.Controls.Add(this.smallScrRadioButton);
            this.screenSettingsPanel.Controls.Add(this.midScrRadioButton);
            this.screenSettingsPanel.Controls.Add(this.largeScrRadioButton);
            this.screenSettingsPanel.Controls.Add(this.fullscreenCheckBox);
            this.screenSettingsPanel.Location = new Point(20, 60);
            this.screenSettingsPanel.Name = "screenSettingsPanel";
            this.screenSettingsPanel.Size = new Size(200, 120);
            this.screenSettingsPanel.TabIndex = 0;

            // screenLabel
            this.screenLabel.Location = new Point(0, 0);
            this.screenLabel.Name = "screenLabel";
            this.screenLabel.Size = new Size(200, 18);
            this.screenLabel.Text = "Velikost okna hry";

            // smallScrRadioButton
            this.smallScrRadioButton.Location = new Point(0, 20);
            this.smallScrRadioButton.Name = "smallScrRadioButton";
            this.smallScrRadioButton.Size = new Size(200, 20);
            this.smallScrRadioButton.TabIndex = 1;
            this.smallScrRadioButton.Text = "Malé";
            this.smallScrRadioButton.CheckedChanged += new EventHandler(this.screenRadioButton_CheckedChanged);

            // midScrRadioButton
            this.midScrRadioButton.Location = new Point(0, 42);
            this.midScrRadioButton.Name = "midScrRadioButton";
            this.midScrRadioButton.Size = new Size(200, 20);
            this.midScrRadioButton.TabIndex = 2;
            this.midScrRadioButton.Text = "Střední";
            this.midScrRadioButton.CheckedChanged += new EventHandler(this.screenRadioButton_CheckedChanged);

            // largeScrRadioButton
            this.largeScrRadioButton.Location = new Point(0, 64);
            this.largeScrRadioButton.Name = "largeScrRadioButton";
            this.largeScrRadioButton.Size = new Size(200, 20);
            this.largeScrRadioButton.TabIndex = 3;
            this.largeScrRadioButton.Text = "Velké";
            this.largeScrRadioButton.CheckedChanged += new EventHandler(this.screenRadioButton_CheckedChanged);

            // fullscreenCheckBox
            this.fullscreenCheckBox.Location = new Point(0, 94);
            this.fullscreenCheckBox.Name = "fullscreenCheckBox";
            this.fullscreenCheckBox.Size = new Size(200, 20);
            this.fullscreenCheckBox.TabIndex = 4;
            this.fullscreenCheckBox.Text = "Celá obrazovka";
            this.fullscreenCheckBox.CheckedChanged += new EventHandler(this.fullscreenCheckBox_CheckedChanged);

            // noUpdateCheckBox
            this.noUpdateCheckBox.Location = new Point(20, 190);
            this.noUpdateCheckBox.Name = "noUpdateCheckBox";
            this.noUpdateCheckBox.Size = new Size(200, 20);
            this.noUpdateCheckBox.TabIndex = 5;
            this.noUpdateCheckBox.Text = "Vypnout aktualizace";
            this.noUpdateCheckBox.CheckedChanged += new EventHandler(this.noUpdateCheckBox_CheckedChanged);

            // Settings
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(240, 225);
            this.Controls.Add(this.screenSettingsPanel);
            this.Controls.Add(this.noUpdateCheckBox);
            this.Name = "Settings";
            this.Padding = new Padding(20, 30, 20, 20);
            this.Resizable = false;
            this.ShowInTaskbar = false;
            this.Style = MetroFramework.MetroColorStyle.Green;
            this.Text = "Nastavení";
            this.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.FormClosing += new FormClosingEventHandler(this.Settings_FormClosing);
            this.screenSettingsPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
