using System.Drawing;

namespace MCTP.TallaLio.Properties
{
    // the plug-in's resources: its settings strings, and blank placeholder images for the logo and the login buttons
    internal static class Resources
    {
        static Icon logo;

        internal static string CommonRegKey { get { return MCTP.TallaLio.ImplMCTP.CommonRegKey; } }
        internal static string MainServerAddress { get { return "127.0.0.1"; } }

        internal static Icon HNMCLogo { get { return logo ?? (logo = Icon.FromHandle(new Bitmap(16, 16).GetHicon())); } }
        internal static Bitmap pnlTest_BackgroundImage { get { return new Bitmap(452, 301); } }
        internal static Bitmap labelSetup_Image { get { return new Bitmap(85, 30); } }
        internal static Bitmap labelSetup2_Image { get { return new Bitmap(85, 30); } }
        internal static Bitmap labelExit_Image { get { return new Bitmap(85, 30); } }
        internal static Bitmap labelExit2_Image { get { return new Bitmap(85, 30); } }
        internal static Bitmap labelLogin_Image { get { return new Bitmap(85, 30); } }
        internal static Bitmap labelLogin2_Image { get { return new Bitmap(85, 30); } }
    }
}
