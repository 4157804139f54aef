/*
 * Connects a trading host to this plugin through COM-visible property-window and info interfaces.
 * The constructors store the registry key, icon, caption and layout, and mark the dialog as OEM
 * for any layout other than IB and TMI. The version-2 interface methods first create one static
 * PluginControl shared by every instance. They then either make sure the host holds a
 * Fenvivia.TraderAdditionalParams, or show a modal form and copy the edited parameters back to the
 * host. The version-1 methods only return true, and Writelog appends timestamped lines to a daily
 * file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ATPluginInterfaceInterop;
using System.Runtime.InteropServices;
using System.IO;
using KFCLibNet;
using Cubic.CSTC;
using Ionic.Zip;

namespace MCTP
{
	/// <summary>
	/// Summary description for MCPropertyDlg.
	/// </summary>
    [ComVisible(true)]
    public class MCPropertyDlg :
        MTPA_ITradingPluginPropertiesWindow2, MTPA_ITradingPluginInfo, MTPA_ITradingPluginPropertiesWindow
    {
        /// <summary>
        /// Stays false when the first constructor is used, which also leaves the layout at IB.
        /// </summary>
        bool isOEM = false;
		public MCPropertyDlg(string commonRegKey, System.Drawing.Icon icon, string caption)
		{
            CommonRegKey_ = commonRegKey;
            AppIcon_ = icon;
            Caption_ = caption;
		}

        public MCPropertyDlg(string commonRegKey, System.Drawing.Icon icon, string caption, Fenvivia.LayoutType frmLayout)
        {
            CommonRegKey_ = commonRegKey;
            AppIcon_ = icon;
            Caption_ = caption;
            FrmLayout_ = frmLayout;

            // The two known layouts, IB and TMI, are non-OEM, and every other layout value
            // switches the form into OEM mode.
            if (FrmLayout_ != Fenvivia.LayoutType.IB 
                && FrmLayout_ != Fenvivia.LayoutType.TMI)
                isOEM = true;
        }

        string CommonRegKey_;
        string Caption_;
        private System.Drawing.Icon AppIcon_;
        public string CLSID_;

        /// <summary>
        /// Static, so every dialog instance and both InitializePlugin overloads share whichever
        /// PluginControl was created first.
        /// </summary>
        static PluginControl Plugin_ = null;
        Fenvivia.LayoutType FrmLayout_ = Fenvivia.LayoutType.IB;

        #region private method
        /// <summary>
        /// Only the first call builds the control, so a later call with a different host keeps the
        /// existing plugin.
        /// </summary>
        private void InitializePlugin(MTPA_HOST_ITradingPlugin host)
        {
            if (Plugin_ == null)
            {
                Plugin_ = new PluginControl(host.Plugin as MTPA_ITradingPlugin);
            }
        }
        /// <summary>
        /// Public entry for callers that hold the plugin directly rather than a host, with the same
        /// create-once rule.
        /// </summary>
        public static void InitializePlugin(MTPA_ITradingPlugin plungin)
        {
            if (Plugin_ == null)
            {
                Plugin_ = new PluginControl(plungin);
            }
        }
        #endregion

        #region MTPA_ITradingPluginPropertiesWindow 成員

        bool MTPA_ITradingPluginPropertiesWindow.SetDefaultProperties(ATPluginInterfaceInterop.MTPA_HOST_ITradingPlugin Host, ATPluginInterfaceInterop.MTPA_MCSymbolInfo MCSymbolInfo)
        {
            return true;
        }

		bool MTPA_ITradingPluginPropertiesWindow.ShowProperties(ulong ParentHWND, ATPluginInterfaceInterop.MTPA_HOST_ITradingPlugin Host, ATPluginInterfaceInterop.MTPA_MCSymbolInfo MCSymbolInfo)
		{
            return true;
		}

        /// <summary>
        /// Afterwards the host always holds a Fenvivia.TraderAdditionalParams: an existing one is
        /// kept, and a null or other-typed value is replaced with a new default.
        /// </summary>
        bool MTPA_ITradingPluginPropertiesWindow2.SetDefaultProperties(ATPluginInterfaceInterop.MTPA_HOST_ITradingPlugin Host, ATPluginInterfaceInterop.MTPA_MCSymbolInfo2 _SymbolInfo)
        {
            InitializePlugin(Host);

            Fenvivia.TraderAdditionalParams param = Host.TraderAdditionalParams as Fenvivia.TraderAdditionalParams;
            if (param == null)
            {
                param = new Fenvivia.TraderAdditionalParams();
            }
            Host.TraderAdditionalParams = param;
            return true;
        }


        

        /// <summary>
        /// Layout, caption and icon are set before Execute so the form shows them. On cancel the
        /// host's parameters are left untouched and false is returned.
        /// </summary>
        bool MTPA_ITradingPluginPropertiesWindow2.ShowProperties(ulong ParentHWND, ATPluginInterfaceInterop.MTPA_HOST_ITradingPlugin Host, ATPluginInterfaceInterop.MTPA_MCSymbolInfo2 _SymbolInfo)
        {
            InitializePlugin(Host);
            Fenvivia.TraderAdditionalParamsForm dlg = new Fenvivia.TraderAdditionalParamsForm();
            dlg.SetLayout(FrmLayout_, isOEM);
            // Prefixes the form's own title, so a caption "X" yields "X / " followed by the
            // original title.
            dlg.Text =  Caption_ + " / " +  dlg.Text;
            dlg.Icon = AppIcon_;
            dlg.CreateControl();
            if (!dlg.Execute(ParentHWND, Plugin_, Host.TraderAdditionalParams as Fenvivia.TraderAdditionalParams, CommonRegKey_, false))
            {
                dlg.Dispose();
                return false;
            }
            Host.TraderAdditionalParams = dlg.TraderAdditionalParams;
            dlg.Dispose();
            return true;
        }
        #endregion

		#region MTPA_ITradingPluginInfo 成員

		MTPA_OrdrsProcessingBasis MTPA_ITradingPluginInfo.OrdresProcessingBasis
		{
			get { 
				return MTPA_OrdrsProcessingBasis.MTPA_ONE_ORDER_ONE_MESSAGE; 
        }
		}

		string MTPA_ITradingPluginInfo.PropertyWindowCLSID
		{
            // Null unless a caller assigned the public CLSID_ field.
            get { return CLSID_; }
		}

		#endregion

        /// <summary>
        /// Appends to a file named ShowWindows plus year, two-digit month and two-digit day, so
        /// month 3 and day 7 end in "0307.log". The folder is created if missing, and any exception
        /// is swallowed so logging never stops the caller.
        /// </summary>
        public static void Writelog(string message)
        {
            try
            {
                string filePath = @"C:\BaseImp\";
                DateTime dtNow = DateTime.Now;
                string path = string.Format(@"{0}ShowWindows{1}{2:00}{3:00}.log", filePath, dtNow.Year, dtNow.Month, dtNow.Day);

                string content = dtNow.Date.ToShortDateString() + " " + dtNow.TimeOfDay + " " + "訊息:" + message;
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.WriteLine(content);
                }
            }
            catch 
            {
            }
        }
    }
}
