namespace GameUpdater.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("GameUpdater.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap BG => (Bitmap)ResourceManager.GetObject("BG", Culture);

        internal static Bitmap SettingsGear => (Bitmap)ResourceManager.GetObject("SettingsGear", Culture);

        /// <summary>
        /// A small placeholder file, not the WinSCP executable: the WinSCP stand-in runs none.
        /// </summary>
        internal static byte[] WinSCP => (byte[])ResourceManager.GetObject("WinSCP", Culture);
    }
}
