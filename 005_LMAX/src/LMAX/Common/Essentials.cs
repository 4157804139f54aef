/*
 * Holds the broker login settings, stores them per context in the current user's registry, and
 * shows a modal dialog that edits them. The dialog receives a LoginParams or, when given null,
 * loads one through ParamsStorage for its context string. It fills the controls, and on OK builds
 * a new LoginParams from them, saves it under the same context and writes back the per-product
 * default server map. That map, DefaultConfigVSUrl, is read from its own registry value when the
 * dialog is built and fills the URL box when the URL is empty or the user picks another connection
 * type. Both stores serialise through Utils.FromString and AsString (the login settings protected
 * for the current user), and after logging any failure they fall back to built-in defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.Order;
using Microsoft.Win32;
using ProductPathInfo;
using IxteTo.DataFeeds;

namespace LMAX.Common
{
    /// <summary>
    /// Equality covers all seven settings, password included. The == and != operators go through
    /// object.Equals(left, right), which deals with nulls before it reaches Equals(object).
    /// </summary>
    [Serializable]
    public sealed class LoginParams : IEquatable<LoginParams>
    {
        public static bool operator ==(LoginParams left, LoginParams right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(LoginParams left, LoginParams right)
        {
            return !Equals(left, right);
        }

        public LoginParams(string url, string userName, string password, Com.Lmax.Api.ProductType pType)
        {
            Url = url;
            UserName = userName;
            Password = password;
            PType = pType;
            // Heartbeats start on. The two data-feed flags start false and are left for the caller
            // to set afterwards.
            UseHeartbeats = true;
        }

        /// <summary>
        /// Takes the URL and product type from the shared Default, so the result points at the demo
        /// server with heartbeats on.
        /// </summary>
        public LoginParams(string userName, string password)
            : this(Default.Url, userName, password, Default.PType)
        {}

        public string Url { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public Com.Lmax.Api.ProductType PType { get; set; }
        public bool CacheDownloadedFiles { get; set; }
        public bool BuildTradesFromAskBid { get; set; }
        public bool UseHeartbeats { get; set; }
        
        /// <summary>
        /// Joins every setting except Password into one string, so two params that differ only in
        /// password give the same Hash.
        /// </summary>
        public string Hash => Url + UserName + PType + CacheDownloadedFiles + BuildTradesFromAskBid + UseHeartbeats;

        /// <summary>
        /// Returns the one static instance rather than a fresh copy, so every caller gets the same
        /// object.
        /// </summary>
        public static LoginParams Default => (s_defaults);

        /// <summary>
        /// Password is not needed here; only the URL and the user name must be non-empty.
        /// </summary>
        public bool IsFull => !(string.IsNullOrEmpty(Url) || string.IsNullOrEmpty(UserName));

        /// <summary>
        /// Empty user name and password with the demo product type; the constructor also turns
        /// heartbeats on.
        /// </summary>
        private static readonly LoginParams s_defaults = new LoginParams("https://web-order.london-demo.lmax.com", "", "", Com.Lmax.Api.ProductType.Demo);

        public bool Equals(LoginParams other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return 
                (UseHeartbeats.Equals(other.UseHeartbeats))
                && string.Equals(Url, other.Url) 
                && string.Equals(UserName, other.UserName)
                && string.Equals(Password, other.Password) 
                && PType.Equals(other.PType)
                && CacheDownloadedFiles.Equals(other.CacheDownloadedFiles)
                && BuildTradesFromAskBid.Equals(other.BuildTradesFromAskBid);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == typeof (LoginParams) && Equals((LoginParams) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the same seven fields that Equals compares, multiplying by 397 at each
                // step so that equal params hash alike. The unchecked block lets the product wrap
                // instead of throwing, and null strings add 0.
                var hashCode = UseHeartbeats.GetHashCode();
                hashCode = (hashCode * 397) ^ (Url != null ? Url.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (UserName != null ? UserName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Password != null ? Password.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PType.GetHashCode());
                hashCode = (hashCode * 397) ^ (CacheDownloadedFiles.GetHashCode());
                hashCode = (hashCode * 397) ^ BuildTradesFromAskBid.GetHashCode();
                return hashCode;
            }
        }
    }
}

namespace LMAX.Common
{
    /// <summary>
    /// Each context gets its own subkey under RegPath, and that subkey holds one binary value with
    /// the serialised LoginParams, protected for the current user (a string value saved unprotected
    /// before is read as it is).
    /// </summary>
    public static class ParamsStorage
    {
        private const string c_registry_key = "LoginSettings";

        /// <summary>
        /// Any exception, a failed deserialisation included, is logged through Trace and turns into
        /// LoginParams.Default. An absent subkey also yields Default, without logging.
        /// </summary>
        public static LoginParams Load(string _sub_key)
        {
            try
            {
                using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegPath + @"\" + _sub_key))
                {
                    if ((rk != null))
                    {
                        object o = rk.GetValue(c_registry_key);
                        if (o is byte[]) o = Encoding.UTF8.GetString(ProtectedData.Unprotect((byte[])o, null, DataProtectionScope.CurrentUser));
                        if (!string.IsNullOrEmpty(o.ToString()))
                        {
                            return Utils.FromString<LoginParams>(o.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }

            return LoginParams.Default;
        }

        private static string RegPath
        {
            get { return ProductPathInfo.ProductPathInfo.RegisterPath + @"\LMAX"; }
        }

        /// <summary>
        /// CreateSubKey creates the path if it is missing and opens it for writing. Failures are
        /// only logged, and the method returns normally either way.
        /// </summary>
        public static void Save(LoginParams _val, string _sub_key)
        {
            try
            {
                using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegPath + @"\" + _sub_key))
                {
                    if (rk != null) rk.SetValue(c_registry_key, ProtectedData.Protect(Encoding.UTF8.GetBytes(_val.AsString()), null, DataProtectionScope.CurrentUser));
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }
        }
    }
}

namespace LMAX.Common
{
    public sealed class LoginParamsDlg: Form
    {
        /// <summary>
        /// Maps each product type to the server URL the dialog offers for it. The map is stored as
        /// one serialised value directly under RegPath and is shared by all contexts.
        /// </summary>
        [Serializable]
        public sealed class DefaultConfigVSUrl
        {
            private const string c_registry_key = "DefaultLoginDlgCfg";

            private static string RegPath
            {
                get { return ProductPathInfo.ProductPathInfo.RegisterPath + @"\LMAX"; }
            }

            /// <summary>
            /// Falls back the same way as ParamsStorage.Load: any failure is logged and a fresh
            /// built-in map is returned.
            /// </summary>
            private static DefaultConfigVSUrl load()
            {
                try
                {
                    using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegPath))
                    {
                        if ((rk != null))
                        {
                            object o = rk.GetValue(c_registry_key);
                            if (!string.IsNullOrEmpty(o.ToString()))
                            {
                                return Utils.FromString<DefaultConfigVSUrl>(o.ToString());
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
                return Default;
            }

            /// <summary>
            /// Builds a new instance on every call, with only Demo and Live keys. Indexing any
            /// other product type throws KeyNotFoundException.
            /// </summary>
            private static DefaultConfigVSUrl Default
            {
                get 
                { 
                    return new DefaultConfigVSUrl(
                        new KeyValuePair<Com.Lmax.Api.ProductType, string>(Com.Lmax.Api.ProductType.Demo, "https://web-order.london-demo.lmax.com"),
                        new KeyValuePair<Com.Lmax.Api.ProductType, string>(Com.Lmax.Api.ProductType.Live, "https://api.lmaxtrader.com")
                        ); 
                }
            }    

            /// <summary>
            /// The field initializer has already created m_stg when this body runs, so Add works
            /// here. A repeated key would make Add throw.
            /// </summary>
            private DefaultConfigVSUrl(params KeyValuePair<Com.Lmax.Api.ProductType, string>[] _vals)
            {
                foreach (var e in _vals)
                    m_stg.Add(e.Key, e.Value);
            }

            /// <summary>
            /// Takes over the dictionary of the loaded or default instance instead of copying its
            /// entries; readonly allows this one assignment inside a constructor.
            /// </summary>
            public DefaultConfigVSUrl()
            {
                m_stg = load().m_stg;
            }
            
            /// <summary>
            /// Writes the whole map back, creating the key if needed; errors are only logged.
            /// </summary>
            public void Flush()
            {
                try
                {
                    using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegPath))
                    {
                        if (rk != null) rk.SetValue(c_registry_key, this.AsString());
                    }
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.ToString());
                }
            }

            public string this[Com.Lmax.Api.ProductType _val]
            {
                get { return m_stg[_val];} 
                set { m_stg[_val] = value;}
            }

            private readonly Dictionary<Com.Lmax.Api.ProductType, string> m_stg = new Dictionary<Com.Lmax.Api.ProductType, string>();
        }

        /// <summary>
        /// Holds the values shown at start and, after OK, the newly built settings that were saved.
        /// </summary>
        public LoginParams Params { get; set; }
        /// <summary>
        /// Registry subkey name passed to ParamsStorage for both load and save.
        /// </summary>
        private readonly string m_ctx;
        /// <summary>
        /// Whether the data-feed options are shown and copied into Params on OK.
        /// </summary>
        private readonly bool m_is_df;

        /// <summary>
        /// Initialised before the constructor body runs, so the registry map is already loaded when
        /// the controls are filled.
        /// </summary>
        private readonly DefaultConfigVSUrl m_default_assoc = new DefaultConfigVSUrl();

        public LoginParamsDlg(LoginParams _params, string _ctx, string _caption, bool _is_df)
        {
            Params = _params;
            m_ctx = _ctx;
            if (ReferenceEquals(null, Params))
                Params = ParamsStorage.Load(m_ctx);

            // Params is resolved first, then the controls are created here, because every later
            // line writes into a control.
            InitializeComponent();
            Text = _caption;
            // Always selects one of the combo's two items, and CurrentPT later depends on that.
            cbConnectionType.SelectedItem = ProductTypeAsString(Params);
            tbURL.Text = Params.Url;
            tbLogin.Text = Params.UserName;
            tbPassword.Text = Params.Password;
            cbBuildTradesFromAsksBids.Checked = Params.BuildTradesFromAskBid;
            cbUseHeartbeats.Checked = Params.UseHeartbeats;
            if (!_is_df) this.cbBuildTradesFromAsksBids.Visible = false;

            // Only an empty URL is replaced. For example, loaded params with a Live type and an
            // empty URL show the Live entry from the default map.
            if (string.IsNullOrEmpty(Params.Url))
            {
                tbURL.Text = m_default_assoc[Params.PType];
            }

            m_is_df = _is_df;
            cbCacheDQFiles.Visible = m_is_df;
            if (m_is_df) cbCacheDQFiles.Checked = Params.CacheDownloadedFiles;
        }

        /// <summary>
        /// Any product type other than Demo is shown as Real, and String2ProductType maps Real back
        /// to Live.
        /// </summary>
        private static string ProductTypeAsString(LoginParams _params)
        {
            if (Com.Lmax.Api.ProductType.Demo == _params.PType)
                return "Demo";
            return "Real";
        }

        /// <summary>
        /// Runs before the form closes with the DialogResult.OK set in the designer. It builds a
        /// fresh LoginParams, so when m_is_df is false the two data-feed flags are saved as false
        /// whatever the incoming params held.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            Params = new LoginParams(tbURL.Text, tbLogin.Text, tbPassword.Text, CurrentPT)
                         {
                             UseHeartbeats = cbUseHeartbeats.Checked
                         };
            if (m_is_df)
            {
                Params.CacheDownloadedFiles = cbCacheDQFiles.Checked;
                Params.BuildTradesFromAskBid = cbBuildTradesFromAsksBids.Checked;
            }
            ParamsStorage.Save(Params, m_ctx);
            // Writes the shared URL map back under RegPath, next to the per-context save.
            m_default_assoc.Flush();
        }

        private Com.Lmax.Api.ProductType CurrentPT
        {
            get
            {
                return String2ProductType(cbConnectionType.SelectedItem.ToString());
            }
        }

        /// <summary>
        /// Only the exact string Demo gives Demo; Real and anything else give Live.
        /// </summary>
        private static Com.Lmax.Api.ProductType String2ProductType(string s)
        {
            if ("Demo" == s)
                return Com.Lmax.Api.ProductType.Demo;
            return Com.Lmax.Api.ProductType.Live;
        }

        /// <summary>
        /// SelectionChangeCommitted fires only on user changes, not when the constructor sets
        /// SelectedItem. A saved custom URL therefore survives opening the dialog, and it is
        /// replaced once the user picks a type.
        /// </summary>
        private void cbConnectionType_SelectionChangeCommitted(object sender, EventArgs e)
        {
            tbURL.Text = m_default_assoc[CurrentPT];
        }

        #region Windows From Generated Code 
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbURL;
        private System.Windows.Forms.TextBox tbLogin;
        private System.Windows.Forms.TextBox tbPassword;
        private ComboBox cbConnectionType;
        private CheckBox cbCacheDQFiles;
        private CheckBox cbBuildTradesFromAsksBids;
        private CheckBox cbUseHeartbeats;

        /// <summary>
        /// button2 is the accept button, returning DialogResult.OK, and button1 is the cancel
        /// button. The combo is a drop-down list, so once set its selection is always Demo or Real.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tbURL = new System.Windows.Forms.TextBox();
            this.tbLogin = new System.Windows.Forms.TextBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.cbConnectionType = new System.Windows.Forms.ComboBox();
            this.cbCacheDQFiles = new System.Windows.Forms.CheckBox();
            this.cbBuildTradesFromAsksBids = new System.Windows.Forms.CheckBox();
            this.cbUseHeartbeats = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(399, 215);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 5;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button2.Location = new System.Drawing.Point(309, 215);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 4;
            this.button2.Text = "OK";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Connection:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(23, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "URL:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(23, 76);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(36, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Login:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(23, 106);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(56, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "Password:";
            // 
            // tbURL
            // 
            this.tbURL.Location = new System.Drawing.Point(132, 45);
            this.tbURL.Name = "tbURL";
            this.tbURL.Size = new System.Drawing.Size(342, 20);
            this.tbURL.TabIndex = 1;
            // 
            // tbLogin
            // 
            this.tbLogin.Location = new System.Drawing.Point(132, 76);
            this.tbLogin.Name = "tbLogin";
            this.tbLogin.Size = new System.Drawing.Size(342, 20);
            this.tbLogin.TabIndex = 2;
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(132, 106);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(342, 20);
            this.tbPassword.TabIndex = 3;
            this.tbPassword.UseSystemPasswordChar = true;
            // 
            // cbConnectionType
            // 
            this.cbConnectionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbConnectionType.FormattingEnabled = true;
            this.cbConnectionType.Items.AddRange(new object[] {
            "Demo",
            "Real"});
            this.cbConnectionType.Location = new System.Drawing.Point(132, 12);
            this.cbConnectionType.Name = "cbConnectionType";
            this.cbConnectionType.Size = new System.Drawing.Size(342, 21);
            this.cbConnectionType.TabIndex = 0;
            this.cbConnectionType.SelectionChangeCommitted += new System.EventHandler(this.cbConnectionType_SelectionChangeCommitted);
            // 
            // cbCacheDQFiles
            // 
            this.cbCacheDQFiles.AutoSize = true;
            this.cbCacheDQFiles.Location = new System.Drawing.Point(26, 138);
            this.cbCacheDQFiles.Name = "cbCacheDQFiles";
            this.cbCacheDQFiles.Size = new System.Drawing.Size(169, 17);
            this.cbCacheDQFiles.TabIndex = 6;
            this.cbCacheDQFiles.Text = "Cache downloaded quote files";
            this.cbCacheDQFiles.UseVisualStyleBackColor = true;
            // 
            // cbBuildTradesFromAsksBids
            // 
            this.cbBuildTradesFromAsksBids.AutoSize = true;
            this.cbBuildTradesFromAsksBids.Location = new System.Drawing.Point(26, 188);
            this.cbBuildTradesFromAsksBids.Name = "cbBuildTradesFromAsksBids";
            this.cbBuildTradesFromAsksBids.Size = new System.Drawing.Size(238, 17);
            this.cbBuildTradesFromAsksBids.TabIndex = 6;
            this.cbBuildTradesFromAsksBids.Text = "Build Trade Ticks from Ask Ticks && Bid Ticks";
            this.cbBuildTradesFromAsksBids.UseVisualStyleBackColor = true;
            // 
            // cbUseHeartbeats
            // 
            this.cbUseHeartbeats.AutoSize = true;
            this.cbUseHeartbeats.Location = new System.Drawing.Point(26, 163);
            this.cbUseHeartbeats.Name = "cbUseHeartbeats";
            this.cbUseHeartbeats.Size = new System.Drawing.Size(237, 17);
            this.cbUseHeartbeats.TabIndex = 7;
            this.cbUseHeartbeats.Text = "Use heartbeats for connection loss detection";
            this.cbUseHeartbeats.UseVisualStyleBackColor = true;
            // 
            // LoginParamsDlg
            // 
            this.AcceptButton = this.button2;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(486, 250);
            this.Controls.Add(this.cbUseHeartbeats);
            this.Controls.Add(this.cbBuildTradesFromAsksBids);
            this.Controls.Add(this.cbCacheDQFiles);
            this.Controls.Add(this.cbConnectionType);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.tbLogin);
            this.Controls.Add(this.tbURL);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginParamsDlg";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "LMAX Settings";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
