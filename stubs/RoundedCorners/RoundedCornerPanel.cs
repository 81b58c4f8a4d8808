// Stand-in for the RoundedCorners library: a panel that paints a translucent rounded rectangle.
namespace RoundedCorners
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    public class RoundedCornerPanel : Panel
    {
        private const int Radius = 20;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle r = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
            using (GraphicsPath path = new GraphicsPath())
            using (Brush fill = new SolidBrush(Color.FromArgb(160, Color.DimGray)))
            {
                path.AddArc(r.X, r.Y, Radius, Radius, 180, 90);
                path.AddArc(r.Right - Radius, r.Y, Radius, Radius, 270, 90);
                path.AddArc(r.Right - Radius, r.Bottom - Radius, Radius, Radius, 0, 90);
                path.AddArc(r.X, r.Bottom - Radius, Radius, Radius, 90, 90);
                path.CloseFigure();
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                e.Graphics.FillPath(fill, path);
            }
        }
    }
}
