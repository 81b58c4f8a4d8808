// Stand-in for MetroFramework's styles and message box: the enums with the values the launcher uses,
// and a real Windows Forms message box that returns the user's answer.
namespace MetroFramework
{
    using System.Windows.Forms;

    public enum MetroColorStyle
    {
        Green
    }

    public enum MetroThemeStyle
    {
        Light,
        Dark
    }

    public static class MetroMessageBox
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}
