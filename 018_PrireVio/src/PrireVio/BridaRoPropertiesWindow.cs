/*
 * Gives the host a COM-visible properties window for the connection settings. ShowProperties opens
 * the BridaRoSettings dialog modally and passes its result to the host. SetDefaultProperties
 * reads four saved settings through Utils.ReadSettings and uses fixed localhost values if the read
 * fails. Both methods report their result only by assigning Host.ConnectionParams. Both return
 * true, and a cancelled dialog is signalled by an exception.
 */
using System;
using System.Runtime.InteropServices;
using ATPluginInterfaceInterop;
using IxteTo;
using System.Windows.Forms;

namespace PrireVio
{
    /// <summary>
    /// The Guid from GUIDS becomes this class's CLSID, so COM clients create it under that
    /// identity.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), 
    Guid(IxteTo.GuidsDefinitions.GUIDS.CLSID_DEFINE_PropWindow)]
    [ComVisible(true)]
    public sealed class BridaRoPropertiesWindow 
        : MTPA_ITradingPluginPropertiesWindow2
    {
        #region MTPA_ITradingPluginPropertiesWindow2 Members

        public bool ShowProperties(ulong ParentHWND, MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 MCSymbolInfo)
        {
            using (BridaRoSettings connForm = new BridaRoSettings())
            {
                // Any result other than OK throws a COMException with HRESULT 1 and an empty message
                // instead of returning false, and Host.ConnectionParams is left unchanged.
                if (connForm.ShowDialog() == DialogResult.OK)
                {
                    Host.ConnectionParams = connForm.GetSettings();
                }
                else
                {
                    // cancel was pressed
                    throw new System.Runtime.InteropServices.COMException(string.Empty, 1);
                }
            }

            return true;
        }

        public bool SetDefaultProperties(MTPA_HOST_ITradingPlugin Host, MTPA_MCSymbolInfo2 MCSymbolInfo)
        {
            SConnectionParams default_params = new SConnectionParams();
            bool bReadSuccess = true;
            string[] defaults = null;
            
            // The values come back in the same order as the names, so indices 0 to 3 below depend
            // on this array's order.
            bReadSuccess = Utils.ReadSettings(new string[] {Utils.PropName_TCPAddress, 
                                            Utils.PropName_TCPPort, 
                                            Utils.PropName_HttpAddress,
                                            Utils.PropName_HttpPort}, out defaults);

            // if the results do not look right, put down something anyways
            if (!bReadSuccess)
            {
                // get back to the host with them
                default_params.m_IP = "localhost";
                default_params.m_port = 5333;
                default_params.m_http_IP = "localhost";
                default_params.m_http_port = 8333;
            }
            else
            {
                // transform the input into a structure
                default_params.m_IP = defaults[0];
                // A read that succeeds can still hold a bad port such as "abc" or "70000";
                // the fixed localhost port is used for it then.
                ushort port;
                default_params.m_port = ushort.TryParse(defaults[1], out port) ? port : (ushort)5333;
                default_params.m_http_IP = defaults[2];
                default_params.m_http_port = ushort.TryParse(defaults[3], out port) ? port : (ushort)8333;
            }

            Host.ConnectionParams = default_params;

            return true;
        }

        #endregion
    }
}
