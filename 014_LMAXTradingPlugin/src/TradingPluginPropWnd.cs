/*
 * COM-visible properties window through which the host edits or seeds the plugin's connection
 * parameters, kept on the host as a string. ShowProperties starts from the parameters saved for
 * the "Trading" context and prefers the host's current string when it parses. It then shows the
 * login dialog and writes the result back. SetDefaultProperties writes saved parameters only when
 * the host's are missing, unparsable or incomplete. The overloads taking the older symbol-info
 * type do nothing and return false.
 */
using ATPluginInterfaceInterop;
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using LMAX.Common;

namespace LMAX.TradingPlugin
{
    [Guid("b1c2a6bf-f732-45bd-aa23-1d3b945221ee")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public sealed class TradingPluginPropWnd : MTPA_ITradingPluginPropertiesWindow2, MTPA_ITradingPluginPropertiesWindow
    {
        private const string c_ctx = "Trading";
        /// <summary>
        /// Must equal the Guid attribute on this class.
        /// </summary>
        internal const string my_clsid = "b1c2a6bf-f732-45bd-aa23-1d3b945221ee";
        /// <summary>
        /// HRESULT used to report a dismissed dialog to the COM caller.
        /// </summary>
        private const int S_FALSE = 1;

        public bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 _SymbolInfo)
        {
            var login_params = ParamsStorage.Load(c_ctx);
            try
            {
                login_params = Utils.FromString<LoginParams>(Host.ConnectionParams.ToString());
            }
            catch (SystemException)
            {
                //better to leave by Storage.Load() filled default values
            }
            using (var dialog = new LoginParamsDlg(login_params, c_ctx, "Properties LMAX", false))
                switch (dialog.ShowDialog(Control.FromHandle(new IntPtr((long)ParentHWND))))
                {
                    case DialogResult.OK:
                        Host.ConnectionParams = Utils.AsString(dialog.Params);
                        // Reports a change by LoginParams' != operator between the starting and
                        // the confirmed parameters.
                        return login_params != dialog.Params;
                    default:
                        // Any result other than OK reaches the COM caller as an exception carrying
                        // S_FALSE.
                        throw new COMException(string.Empty, S_FALSE);
                }
        }

        public bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 _SymbolInfo)
        {
            try
            {
                // Host parameters that parse and are full are left alone and false is returned.
                // Otherwise the saved ones replace them and true is returned.
                var host_params = Utils.FromString<LoginParams>(Host.ConnectionParams.ToString());
                if (host_params.IsFull)
                    return false;
            }
            catch (SystemException)
            {
            }
            Host.ConnectionParams = Utils.AsString(ParamsStorage.Load(c_ctx));     
            return true;
        }

        #region  Unsupported functionality

        public bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo)
        {
            return false;
        }

        public bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo MCSymbolInfo)
        {
            return false;
        }

        #endregion
    }
}
