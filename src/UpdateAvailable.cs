namespace GameUpdater
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using MetroFramework.Forms;

    /// <summary>
    /// Asks whether to download the server's version now.
    /// </summary>
    public class UpdateAvailable : MetroForm
    {
        private MainFrame main;

        private Label versionsLabel;
        private Button acceptButton;
        private Button declineButton;

        /// <summary>
        /// main receives startUpdate when the user accepts, so it must not be null; updateObj
        /// supplies the server version shown.
        /// </summary>
        public UpdateAvailable(MainFrame main, XMLProcessing updateObj, Version currentVersion, Icon programIco)
        {
            this.main = main;
            this.InitializeComponent();
            if (programIco != null)
            {
                this.Icon = programIco;
            }

            // A null currentVersion gives the unknown-version line instead of a number.
            this.versionsLabel.Text = (currentVersion != null ? "Nainstalovaná verze: " + currentVersion : "Nainstalovaná verze je neznámá")
                + "\nVerze na serveru: " + updateObj.ServerVersion + "\n\nChcete hru aktualizovat nyní?";
        }

        private void acceptButton_Click(object sender, EventArgs e)
        {
            // The dialog is closed before MainFrame takes over the update.
            this.Close();
            this.main.startUpdate();
        }

        private void declineButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.versionsLabel = new Label();
            this.acceptButton = new Button();
            this.declineButton = new Button();
            this.SuspendLayout();

            // versionsLabel
            this.versionsLabel.Font = new Font("Tahoma", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.versionsLabel.Location = new Point(23, 63);
            this.versionsLabel.Name = "versionsLabel";
            this.versionsLabel.Size = new Size(334, 80);
            this.versionsLabel.TabIndex = 0;

            // acceptButton
            this.acceptButton.BackColor = Color.Silver;
            this.acceptButton.ForeColor = Color.Green;
            this.acceptButton.Location = new Point(23, 150);
            this.acceptButton.Name = "acceptButton";
            this.acceptButton.Size = new Size(160, 30);
            this.acceptButton.TabIndex = 1;
            this.acceptButton.Text = "Aktualizovat";
            this.acceptButton.UseVisualStyleBackColor = false;
            this.acceptButton.Click += new EventHandler(this.acceptButton_Click);

            // declineButton
            this.declineButton.BackColor = Color.Silver;
            this.declineButton.ForeColor = Color.Black;
            this.declineButton.Location = new Point(197, 150);
            this.declineButton.Name = "declineButton";
            this.declineButton.Size = new Size(160, 30);
            this.declineButton.TabIndex = 2;
            this.declineButton.Text = "Později";
            this.declineButton.UseVisualStyleBackColor = false;
            this.declineButton.Click += new EventHandler(this.declineButton_Click);

            // UpdateAvailable
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(380, 200);
            this.Controls.Add(this.versionsLabel);
            this.Controls.Add(this.acceptButton);
            this.Controls.Add(this.declineButton);
            this.Name = "UpdateAvailable";
            this.Padding = new Padding(20, 30, 20, 20);
            this.Resizable = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Style = MetroFramework.MetroColorStyle.Green;
            this.Text = "Dostupná aktualizace";
            this.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.ResumeLayout(false);
        }
    }
}
