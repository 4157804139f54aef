/*
 * Registers a COM broker class built on BaseImplMCTP. Its base is configured with a shared
 * registry key, a log folder under the install directory, a logo, a caption and a professional
 * flag. After that the constructor sets the broker and the layout, initializes the XSim broker,
 * switches to professional mode and sets two queue names. The property dialog class uses the same
 * key, logo, caption and layout, and it is located through the CLSID that the broker reports.
 */
using Cubic.CSTC.Base;
using Cubic.CSTC.Gateway;
using Cubic.CSTC.TW;
using Cubic.CSTC.XSim;
using Cubic.CSTC.XSim64;
using Cubic.Dialogs;
using Cubic.Fenvivia;
using Cubic.Fenvivia.Data;
using Cubic.Fenvivia.Layout;
using Cubic.Logging;
using Fenvivia;
using Fenvivia.Logging;
using Fenvivia.Remote;
using System;
using System.Management;
using System.Windows.Forms;

namespace MCTP.TallaLio
{
    [global::System.Runtime.InteropServices.ComVisible(true)]
    [global::System.Runtime.InteropServices.ClassInterface(global::System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [global::System.Runtime.InteropServices.Guid("731FF95C-B88F-4056-BA27-2181458A3DE3")]
    [global::System.Runtime.InteropServices.ProgId("MCTP.TallaLio64.1")]
    public class ImplMCTP : BaseImplMCTP
    {
        public const string CommonRegKey = @"Software\IxteTo\TallaLio MultiCharts64\TraderServer\TallaLio64";
        public const string AppCaption = "示範MultiCharts";

        /// <summary>
        /// Any failure, including a missing key or a missing value, returns the fallback path. The
        /// result is joined directly with "Log", so a stored directory must end with a backslash.
        /// </summary>
        public static string InstallLocation
        {
            get
            {
                try
                {
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\IxteTo\TallaLio MultiCharts64"))
                        return key.GetValue("RootDirectory").ToString();
                }
                catch
                {
                    return @"C:\TallaLio\TallaLio MultiCharts64\";
                }
            }
        }

        /// <summary>
        /// The base constructor arguments, including the registry lookup for the log folder, are
        /// evaluated before any statement in this body runs.
        /// </summary>
        public ImplMCTP()
            :
            base
            (
                CommonRegKey,
               InstallLocation + @"Log", "TallaLio64",
                MCTP.TallaLio.Properties.Resources.HNMCLogo,
                AppCaption, true
            )
        {
            this.SetSpecificBroker(global::Fenvivia.SpecificBrokerEnum.WSP);
            this.SetLayout(global::Fenvivia.LayoutType.TallaLioHtSimLayout);
            XSim.BrokerCreater.InitializeBroker(this);

            this.SetProfessional();
            this.setQueueName("HNBROKERMCS", "HNBROKERMCQ");
        }

        /// <summary>
        /// Links the broker to its property dialog by returning that dialog's braced CLSID.
        /// </summary>
        public override string PropertyWindowCLSID
        {
            get
            {
                return TallaLioPropertyDlg.CLSID;
            }
        }
    }

    [global::System.Runtime.InteropServices.ComVisible(true)]
    [global::System.Runtime.InteropServices.ClassInterface(global::System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [global::System.Runtime.InteropServices.Guid("F1791D2E-BA71-4b10-BB28-AC08373A926B")]
    public class TallaLioPropertyDlg : MCPropertyDlg
    {
        /// <summary>
        /// Must equal the Guid attribute above, and CLSID must be this same value in braces, or the
        /// broker would report a CLSID that does not match this class.
        /// </summary>
        public const string Guid = "F1791D2E-BA71-4b10-BB28-AC08373A926B";
        public const string CLSID = "{F1791D2E-BA71-4b10-BB28-AC08373A926B}";

        public TallaLioPropertyDlg()
            : base(ImplMCTP.CommonRegKey, Properties.Resources.HNMCLogo, ImplMCTP.AppCaption, global::Fenvivia.LayoutType.TallaLioHtSimLayout)
        {
            // Loads market support before the dialog records its own CLSID in the base field.
            Cubic.CSTC.TW.MarketLoader.Initialize(null, XSim.BrokerCreater.MarketSupport);
            CLSID_ = CLSID;
        }
    }
}
