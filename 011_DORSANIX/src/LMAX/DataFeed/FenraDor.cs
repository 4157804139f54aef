/*
 * Supplies a logged-in server service, prompting the user for connection settings through a
 * configuration dialog when they are incomplete or rejected. Settings are loaded lazily from
 * storage under the "Feed" context, and the Service getter loops between checking them, building a
 * proxy and logging in, reopening the dialog as needed. The shared m_params field links the dialog
 * result to later reads of Params.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;

using LMAX.Server.Proxy;
using LMAX.Common;

namespace LMAX.DataFeed
{
    /// <summary>
    /// The class extends base class FenraDorImpl and provides the server service and the configuration dialog. 
    /// </summary>
    [ProgIdAttribute("GARNEVEX.FenraDor.1")]
    [GuidAttribute("066691c8-a9c5-47c3-9a51-cb43b589bac6")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public sealed class FenraDor : FenraDorImpl
    {
        /// <summary>
        /// This constant is the name of the context to store user settings.
        /// </summary>
        const string c_ctx = "Feed";

        /// <summary>
        /// The member contains the LoginParams. 
        /// </summary>
        private LoginParams m_params = null;

        /// <summary>
        /// Showing LMAX Data Feed Configuration Dialog 
        /// </summary>
        protected override bool ShowPropertiesImpl(bool topmost)
        {
            // The dialog starts from Params, which may reload from storage, and saves under the
            // same context.
            LoginParamsDlg dlg = new LoginParamsDlg(Params, c_ctx, "LMAX Data Feed Configuration", true);
            if (topmost)
            {
                dlg.TopMost = true;
                dlg.StartPosition = FormStartPosition.CenterScreen;
            }

            // Disposes the dialog on both the return-true path and the fall-through.
            using (dlg)
            if (DialogResult.OK == dlg.ShowDialog()
                && m_params != dlg.Params)
            {
                // If these new settings are not full, the next Params read discards them and
                // reloads from storage.
                m_params = dlg.Params;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The logged-in server service; the user is asked for connection settings when needed. 
        /// </summary>
        public override ILMAXServer Service
        {
            get
            {
                Exception rethrow = null;
                // retry is true until the settings step is passed, so a failure there ends the
                // loop, while a failure later continues it once.
                bool retry = true;
                while (true)
                {
                    try
                    {
                        bool notSet = !Params.IsFull;
                        // On a repeat pass with complete settings, leave instead of looping again;
                        // the exception from the catch block is then rethrown.
                        if (!retry && !notSet)
                        {
                            break;
                        }

                        // if user name or password are not set
                        if (notSet
                            && null == service_inner)
                        {
                            LogText("Connection settings are not set.");
                            if (!ShowPropertiesImpl(true))
                            {
                                break;
                            }
                        }
                        // From here on a caught exception triggers another pass rather than an
                        // immediate exit.
                        retry = false;

                        if (null == service_inner)
                        {
                            service_inner = new LMAXServerProxy(Params);
                        }
                        if (!service_inner.Service.Connection.IsLoggedIn)
                        { // login to the server
                            LogText(String.Format("Can't connect to {0} by {1}", Params.Url, Params.UserName));

                            // Complete settings that still cannot log in are not offered to the
                            // user again; the loop exits with NotLoggedException.
                            if (Params.IsFull)
                            {
                                break;
                            }
                            // Ask user to check connection settings
                            if (!ShowPropertiesImpl(true))
                            {
                                break;
                            }

                            // The old proxy is dropped so the next pass builds a new one from the
                            // edited settings.
                            dispose_service();
                            retry = true;
                            continue;
                        }

                        return service_inner.Service;
                    }
                    catch (Exception err)
                    {
                        Trace.TraceError(err.ToString());
                        LogText(err.Message);
                        rethrow = err;
                        // For example, an error from the dialog step breaks at once; an error
                        // during login continues, and the next pass with full settings breaks and
                        // rethrows it.
                        if (retry)
                        {
                            break;
                        }
                        continue;
                    }
                }
                // A recorded exception takes precedence over the generic not-logged-in error.
                if (null != rethrow)
                    throw rethrow;
                throw new NotLoggedException();
            }
        }

        private LoginParams Params
        {
            get
            {
                // Cached settings are kept only while complete; otherwise storage is read on every
                // access.
                if (m_params == null
                    || !m_params.IsFull)
                {
                    m_params = ParamsStorage.Load(c_ctx);
                }

                return m_params;
            }
        }
    }
}
