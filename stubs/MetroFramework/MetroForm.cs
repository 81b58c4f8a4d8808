// Stand-in for MetroFramework's MetroForm: a plain Windows Forms window with the members the
// launcher sets, doing their plain work (theme colours, optional header text, a back image).
namespace MetroFramework.Forms
{
    using System.Drawing;
    using System.Windows.Forms;

    public enum MetroFormTextAlign
    {
        Left,
        Center
    }

    public class MetroForm : Form
    {
        private MetroThemeStyle theme;
        private bool resizable = true;

        public bool DisplayHeader { get; set; } = true;

        public MetroColorStyle Style { get; set; }

        public MetroFormTextAlign TextAlign { get; set; }

        public Image BackImage { get; set; }

        public Padding BackImagePadding { get; set; }

        public int BackMaxSize { get; set; }

        public MetroThemeStyle Theme
        {
            get { return this.theme; }
            set
            {
                this.theme = value;
                this.BackColor = value == MetroThemeStyle.Dark ? Color.FromArgb(17, 17, 17) : Color.White;
                this.ForeColor = value == MetroThemeStyle.Dark ? Color.FromArgb(170, 170, 170) : Color.Black;
            }
        }

        public bool Resizable
        {
            get { return this.resizable; }
            set
            {
                this.resizable = value;
                this.FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
                this.MaximizeBox = value;
            }
        }

        public MetroForm()
        {
            this.Theme = MetroThemeStyle.Light;
        }

        public void FocusMe()
        {
            this.Activate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (this.BackImage != null)
            {
                int width = this.BackMaxSize > 0 ? System.Math.Min(this.BackMaxSize, this.BackImage.Width) : this.BackImage.Width;
                int height = this.BackImage.Height * width / this.BackImage.Width;
                e.Graphics.DrawImage(this.BackImage, this.BackImagePadding.Left, this.BackImagePadding.Top, width, height);
            }

            using (Brush accent = new SolidBrush(this.Style == MetroColorStyle.Green ? Color.FromArgb(0, 177, 89) : this.ForeColor))
            {
                e.Graphics.FillRectangle(accent, 0, 0, this.ClientSize.Width, 5);
            }

            if (this.DisplayHeader)
            {
                Rectangle header = new Rectangle(this.Padding.Left, 5, this.ClientSize.Width - this.Padding.Horizontal, this.Padding.Top + 20);
                TextFormatFlags align = this.TextAlign == MetroFormTextAlign.Center ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left;
                using (Font headerFont = new Font(this.Font.FontFamily, 18F))
                {
                    TextRenderer.DrawText(e.Graphics, this.Text, headerFont, header, this.ForeColor, align | TextFormatFlags.VerticalCenter);
                }
            }
        }
    }
}
