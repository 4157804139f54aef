/*
 * Shows a borderless modal login form and returns the credentials that the broker login object
 * produces. The constructor builds the controls, loads connection parameters and picks a server
 * entry. ShowLoginDialog resets state, fills fields from saved settings and blocks on ShowDialog.
 * Clicking the login label or pressing Enter leads to CheckHttpLogin, which calls bl.CheckLogin to
 * fill Username, Password and Result, then decides whether to close. SaveUserName persists or
 * clears the remembered name after each attempt. On Load the form logs local component versions
 * and zips the log folder.
 */
namespace Fenvivia
{
    using Cubic.Broker.Log;
    using Cubic.CSTC;
    using Ionic.Zip;
    using MCTP.TallaLio;
    using MCTP.TallaLio.Properties;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;

    public class BrokerLoginDlg : Form
    {
        private bool APICheckResult = false;
        private int APIConnStat = 0;
        /// <summary>
        /// Does the credential check, settings dialog and logging for this form; its checkUpdata
        /// flag decides whether a failed login closes the form or stays open for a retry.
        /// </summary>
        private BrokerLogin bl;
        private CheckBox chkSaveName;
        private BrokerConnectionParams connParams;
        private string CommonRegKey = MCTP.TallaLio.Properties.Resources.CommonRegKey;
        private IContainer components = null;
        private ComboBox comboBoxServer;
        private ComponentResourceManager resources = new ComponentResourceManager(typeof(Fenvivia.BrokerLoginDlg));
        /// <summary>
        /// Value returned by ShowLoginDialog; every exit path except a successful CheckHttpLogin
        /// leaves it false.
        /// </summary>
        private bool Result;
        private Label label3;
        private Label labDatafeedVer;
        private Label labelBackground2;
        private Label labelExit;
        private Label labelExit2;
        private Label labelForget2;
        private Label labelLogin;
        private Label labelLogin2;
        private Label labelSetup;
        private Label labelSetup2;
        private Label labMainVer;
        private Label labOrderVer;
        private Panel pnlContainer;
        private Panel pnlTest;
        private RadioButton rbtnMain;
        private RadioButton rbtnSim;
        private MaskedTextBox txtPassword;
        private TextBox txtUsername;
        private string MainServerAddress = MCTP.TallaLio.Properties.Resources.MainServerAddress;
        /// <summary>
        /// Filled as out arguments by bl.CheckLogin and copied to the caller once the dialog
        /// closes; labelExit_Click empties them.
        /// </summary>
        private string Password = "";
        private string Username = "";

        public BrokerLoginDlg()
        {
            // Must run before RestoreServerSetting, which sets comboBoxServer.SelectedIndex and
            // needs the combo box to exist.
            this.InitializeComponent();
            this.bl = new MCTP.TallaLio.TallaLioBrokerLogin();
            this.connParams = BrokerConnectionParams.Load(this.CommonRegKey);
            this.RestoreServerSetting();
            base.BringToFront();
        }

        private void CheckHttpLogin()
        {
            // bl.CheckLogin receives the server index (0 or 1) and the raw field text, and writes
            // the returned username and password straight into the fields.
            this.Result = this.bl.CheckLogin(this.ServerSelect, this.txtUsername.Text, this.txtPassword.Text, out this.Username, out this.Password);
            // When bl.checkUpdata is false and the box is checked, the name is saved whether or
            // not the login succeeded; otherwise it is saved only on success and cleared on
            // failure.
            if (!this.bl.checkUpdata && this.chkSaveName.Checked)
            {
                this.SaveUserName(this.chkSaveName.Checked);
            }
            else
            {
                this.SaveUserName(this.Result);
            }
            if (this.Result)
            {
                base.Close();
                base.DialogResult = DialogResult.OK;
            }
            else if (!this.bl.checkUpdata)
            {
                base.Close();
            }
            else
            {
                // Otherwise the dialog stays open: both fields are cleared and focus goes back to
                // the username for another try.
                this.txtUsername.Text = string.Empty;
                this.txtPassword.Text = string.Empty;
                this.txtUsername.Focus();
                this.txtUsername.BringToFront();
                base.DialogResult = DialogResult.Cancel;
            }
        }

        private void CheckLogin()
        {
            if ((this.txtUsername.Text == "A333333333") && (this.txtPassword.Text == "101"))
            {
                this.CheckHttpLogin();
            }
            else
            {
                this.CheckHttpLogin();
            }
        }

        private void comboBoxServer_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Shared by the KeyDown handlers of both text boxes, so pressing Enter in either one
        /// submits the form.
        /// </summary>
        private void EnterCheckLogin(Keys keyCode)
        {
            if (keyCode == Keys.Return)
            {
                this.CheckLogin();
            }
        }

        /// <summary>
        /// Builds and places the controls and wires the click, hover, key and load events. The
        /// second-state image labels and the two radio buttons start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(Fenvivia.BrokerLoginDlg));
            this.pnlContainer = new Panel();
            this.pnlTest = new Panel();
            this.comboBoxServer = new ComboBox();
            this.labMainVer = new Label();
            this.labDatafeedVer = new Label();
            this.rbtnSim = new RadioButton();
            this.rbtnMain = new RadioButton();
            this.labOrderVer = new Label();
            this.chkSaveName = new CheckBox();
            this.labelBackground2 = new Label();
            this.labelSetup2 = new Label();
            this.labelExit2 = new Label();
            this.labelForget2 = new Label();
            this.labelLogin2 = new Label();
            this.labelSetup = new Label();
            this.labelExit = new Label();
            this.labelLogin = new Label();
            this.txtPassword = new MaskedTextBox();
            this.label3 = new Label();
            this.txtUsername = new TextBox();
            this.pnlContainer.SuspendLayout();
            this.pnlTest.SuspendLayout();
            base.SuspendLayout();
            this.pnlContainer.Controls.Add(this.pnlTest);
            this.pnlContainer.Dock = DockStyle.Fill;
            this.pnlContainer.Location = new Point(0, 0);
            this.pnlContainer.Name = "pnlContainer";
            this.pnlContainer.Size = new Size(0x1c4, 0x12d);
            this.pnlContainer.TabIndex = 1;
            this.pnlTest.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.pnlTest.BackgroundImage = MCTP.TallaLio.Properties.Resources.pnlTest_BackgroundImage;
            this.pnlTest.BackgroundImageLayout = ImageLayout.Center;
            this.pnlTest.Controls.Add(this.comboBoxServer);
            this.pnlTest.Controls.Add(this.labMainVer);
            this.pnlTest.Controls.Add(this.labDatafeedVer);
            this.pnlTest.Controls.Add(this.rbtnSim);
            this.pnlTest.Controls.Add(this.rbtnMain);
            this.pnlTest.Controls.Add(this.labOrderVer);
            this.pnlTest.Controls.Add(this.chkSaveName);
            this.pnlTest.Controls.Add(this.labelBackground2);
            this.pnlTest.Controls.Add(this.labelSetup2);
            this.pnlTest.Controls.Add(this.labelExit2);
            this.pnlTest.Controls.Add(this.labelForget2);
            this.pnlTest.Controls.Add(this.labelLogin2);
            this.pnlTest.Controls.Add(this.labelSetup);
            this.pnlTest.Controls.Add(this.labelExit);
            this.pnlTest.Controls.Add(this.labelLogin);
            this.pnlTest.Controls.Add(this.txtPassword);
            this.pnlTest.Controls.Add(this.label3);
            this.pnlTest.Controls.Add(this.txtUsername);
            this.pnlTest.Dock = DockStyle.Fill;
            this.pnlTest.Location = new Point(0, 0);
            this.pnlTest.Name = "pnlTest";
            this.pnlTest.Size = new Size(0x1c4, 0x12d);
            this.pnlTest.TabIndex = 0;
            this.comboBoxServer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxServer.FormattingEnabled = true;
            this.comboBoxServer.Items.AddRange(new object[] { "國內下單專用", "國內外下單" });
            this.comboBoxServer.Location = new Point(0xed, 0x4d);
            this.comboBoxServer.Name = "comboBoxServer";
            this.comboBoxServer.Size = new Size(190, 20);
            this.comboBoxServer.TabIndex = 0x16;
            this.labMainVer.AutoSize = true;
            this.labMainVer.BackColor = Color.Transparent;
            this.labMainVer.Font = new Font("新細明體", 8f);
            this.labMainVer.ForeColor = SystemColors.WindowFrame;
            this.labMainVer.Location = new Point(80, 0x114);
            this.labMainVer.Name = "labMainVer";
            this.labMainVer.Size = new Size(0x22, 11);
            this.labMainVer.TabIndex = 0x12;
            this.labMainVer.Text = "6.0.3.0";
            this.labDatafeedVer.AutoSize = true;
            this.labDatafeedVer.BackColor = Color.Transparent;
            this.labDatafeedVer.Font = new Font("新細明體", 8f);
            this.labDatafeedVer.ForeColor = SystemColors.WindowFrame;
            this.labDatafeedVer.Location = new Point(0x177, 0x114);
            this.labDatafeedVer.Name = "labDatafeedVer";
            this.labDatafeedVer.Size = new Size(0x2c, 11);
            this.labDatafeedVer.TabIndex = 0x15;
            this.labDatafeedVer.Text = "1.0.3.680";
            this.rbtnSim.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.rbtnSim.AutoSize = true;
            this.rbtnSim.BackColor = Color.Transparent;
            this.rbtnSim.ForeColor = Color.FromArgb(0, 0x66, 0x97);
            this.rbtnSim.Location = new Point(0x103, 0x3d);
            this.rbtnSim.Name = "rbtnSim";
            this.rbtnSim.Size = new Size(14, 13);
            this.rbtnSim.TabIndex = 20;
            this.rbtnSim.TabStop = true;
            this.rbtnSim.UseVisualStyleBackColor = false;
            this.rbtnSim.Visible = false;
            this.rbtnMain.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.rbtnMain.AutoSize = true;
            this.rbtnMain.BackColor = Color.Transparent;
            this.rbtnMain.ForeColor = Color.FromArgb(0, 0x66, 0x97);
            this.rbtnMain.Location = new Point(0xde, 0x3d);
            this.rbtnMain.Name = "rbtnMain";
            this.rbtnMain.Size = new Size(14, 13);
            this.rbtnMain.TabIndex = 0x13;
            this.rbtnMain.TextAlign = ContentAlignment.MiddleCenter;
            this.rbtnMain.UseVisualStyleBackColor = false;
            this.rbtnMain.Visible = false;
            this.labOrderVer.AutoSize = true;
            this.labOrderVer.BackColor = Color.Transparent;
            this.labOrderVer.Font = new Font("新細明體", 8f);
            this.labOrderVer.ForeColor = SystemColors.WindowFrame;
            this.labOrderVer.Location = new Point(0xe1, 0x114);
            this.labOrderVer.Name = "labOrderVer";
            this.labOrderVer.Size = new Size(0x45, 11);
            this.labOrderVer.TabIndex = 0x11;
            this.labOrderVer.Text = "1.0.4151.35000";
            this.chkSaveName.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.chkSaveName.AutoSize = true;
            this.chkSaveName.BackColor = Color.Transparent;
            this.chkSaveName.CheckAlign = ContentAlignment.MiddleCenter;
            this.chkSaveName.Font = new Font("Times New Roman", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.chkSaveName.ForeColor = SystemColors.Desktop;
            this.chkSaveName.ImageAlign = ContentAlignment.TopCenter;
            this.chkSaveName.Location = new Point(0x103, 0xb3);
            this.chkSaveName.Name = "chkSaveName";
            this.chkSaveName.Size = new Size(15, 14);
            this.chkSaveName.TabIndex = 3;
            this.chkSaveName.UseVisualStyleBackColor = false;
            this.labelBackground2.AutoSize = true;
            this.labelBackground2.Location = new Point(0x232, 0xd5);
            this.labelBackground2.Name = "labelBackground2";
            this.labelBackground2.Size = new Size(0x21, 12);
            this.labelBackground2.TabIndex = 0x10;
            this.labelBackground2.Text = "label1";
            this.labelBackground2.Visible = false;
            this.labelSetup2.BackColor = Color.Transparent;
            this.labelSetup2.Image = (Image)manager.GetObject("labelSetup2.Image");
            this.labelSetup2.Location = new Point(0x225, 0x9c);
            this.labelSetup2.Name = "labelSetup2";
            this.labelSetup2.Size = new Size(0x48, 0x17);
            this.labelSetup2.TabIndex = 14;
            this.labelSetup2.Visible = false;
            this.labelExit2.BackColor = Color.Transparent;
            this.labelExit2.Image = (Image)manager.GetObject("labelExit2.Image");
            this.labelExit2.Location = new Point(0x225, 0x77);
            this.labelExit2.Name = "labelExit2";
            this.labelExit2.Size = new Size(0x48, 0x17);
            this.labelExit2.TabIndex = 13;
            this.labelExit2.Visible = false;
            this.labelForget2.BackColor = Color.Transparent;
            this.labelForget2.Image = (Image)manager.GetObject("labelForget2.Image");
            this.labelForget2.Location = new Point(0x225, 0x52);
            this.labelForget2.Name = "labelForget2";
            this.labelForget2.Size = new Size(0x48, 0x17);
            this.labelForget2.TabIndex = 12;
            this.labelForget2.Visible = false;
            this.labelLogin2.BackColor = Color.Transparent;
            this.labelLogin2.Image = (Image)manager.GetObject("labelLogin2.Image");
            this.labelLogin2.Location = new Point(0x225, 0x2d);
            this.labelLogin2.Name = "labelLogin2";
            this.labelLogin2.Size = new Size(0x48, 0x17);
            this.labelLogin2.TabIndex = 11;
            this.labelLogin2.Visible = false;
            this.labelSetup.BackColor = Color.Transparent;
            this.labelSetup.Image = MCTP.TallaLio.Properties.Resources.labelSetup_Image;
            this.labelSetup.Location = new Point(0x156, 0xcd);
            this.labelSetup.Name = "labelSetup";
            this.labelSetup.Size = new Size(0x55, 30);
            this.labelSetup.TabIndex = 7;
            this.labelSetup.Click += new EventHandler(this.labelSetup_Click);
            this.labelSetup.MouseEnter += new EventHandler(this.labelSetup_MouseEnter);
            this.labelSetup.MouseLeave += new EventHandler(this.labelSetup_MouseLeave);
            this.labelExit.BackColor = Color.Transparent;
            this.labelExit.Image = MCTP.TallaLio.Properties.Resources.labelExit_Image;
            this.labelExit.Location = new Point(0xf6, 0xcd);
            this.labelExit.Name = "labelExit";
            this.labelExit.Size = new Size(0x55, 30);
            this.labelExit.TabIndex = 6;
            this.labelExit.Click += new EventHandler(this.labelExit_Click);
            this.labelExit.MouseMove += new MouseEventHandler(this.labelExit_MouseMove);
            this.labelExit.MouseLeave += new EventHandler(this.labelExit_MouseLeave);
            this.labelLogin.BackColor = Color.Transparent;
            this.labelLogin.Image = MCTP.TallaLio.Properties.Resources.labelLogin_Image;
            this.labelLogin.Location = new Point(0x97, 0xcd);
            this.labelLogin.Name = "labelLogin";
            this.labelLogin.Size = new Size(0x55, 30);
            this.labelLogin.TabIndex = 4;
            this.labelLogin.Click += new EventHandler(this.labelLogin_Click);
            this.labelLogin.MouseEnter += new EventHandler(this.labelLogin_MouseEnter);
            this.labelLogin.MouseLeave += new EventHandler(this.labelLogin_MouseLeave);
            this.txtPassword.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.txtPassword.Font = new Font("Times New Roman", 7.5f);
            this.txtPassword.Location = new Point(238, 0x96);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(190, 0x13);
            this.txtPassword.TabIndex = 2;
            this.txtPassword.KeyDown += new KeyEventHandler(this.txtPassword_KeyDown);
            this.label3.AutoSize = true;
            this.label3.Location = new Point(0xa6, 0x16);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0, 12);
            this.label3.TabIndex = 6;
            this.txtUsername.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.txtUsername.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            this.txtUsername.Cursor = Cursors.IBeam;
            this.txtUsername.Font = new Font("Times New Roman", 10f);
            this.txtUsername.Location = new Point(0xed, 0x73);
            this.txtUsername.MaxLength = 20;
            this.txtUsername.Multiline = true;
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new Size(190, 20);
            this.txtUsername.TabIndex = 1;
            this.txtUsername.KeyDown += new KeyEventHandler(this.txtUsername_KeyDown);
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImageLayout = ImageLayout.None;
            base.ClientSize = new Size(0x1c4, 0x12d);
            base.Controls.Add(this.pnlContainer);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Icon = (Icon)manager.GetObject("$this.Icon");
            base.Name = "BrokerLoginDlg";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "TallaLio MultiCharts";
            base.Load += new EventHandler(this.BrokerLogin_Load);
            base.KeyPress += new KeyPressEventHandler(this.BrokerLogin_KeyPress);
            this.pnlContainer.ResumeLayout(false);
            this.pnlTest.ResumeLayout(false);
            this.pnlTest.PerformLayout();
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Cancels the dialog: ShowLoginDialog then returns false with empty username and password.
        /// </summary>
        private void labelExit_Click(object sender, EventArgs e)
        {
            this.Result = false;
            this.Username = "";
            this.Password = "";
            base.Close();
        }

        private void labelExit_MouseLeave(object sender, EventArgs e)
        {
            this.labelExit.Image = MCTP.TallaLio.Properties.Resources.labelExit_Image;
        }

        private void labelExit_MouseMove(object sender, MouseEventArgs e)
        {
            this.labelExit.Image = MCTP.TallaLio.Properties.Resources.labelExit2_Image;
        }

        private void labelLogin_Click(object sender, EventArgs e)
        {
            // An empty field only shows a message box; no login is tried and the dialog stays
            // open.
            if (string.IsNullOrEmpty(this.txtUsername.Text) || string.IsNullOrEmpty(this.txtPassword.Text))
            {
                MessageBox.Show("請輸入帳號密碼");
            }
            else
            {
                this.CheckLogin();
            }
        }

        private void labelLogin_MouseEnter(object sender, EventArgs e)
        {
            this.labelLogin.Image = MCTP.TallaLio.Properties.Resources.labelLogin2_Image;
        }

        private void labelLogin_MouseLeave(object sender, EventArgs e)
        {
            this.labelLogin.Image = MCTP.TallaLio.Properties.Resources.labelLogin_Image;
        }

        private void labelSetup_Click(object sender, EventArgs e)
        {
            // Turns off TopMost while the settings dialog from bl.PropertySetting and the message
            // are shown, then turns it back on. The form then closes with Result false, so the
            // caller gets no credentials after a settings change.
            this.TopMost = false;
            this.bl.PropertySetting();
            MessageBox.Show(this, "設定已變更,請重新開啟華南MultiCharts");
            this.TopMost = true;
            this.Result = false;
            base.Close();
        }

        private void labelSetup_MouseEnter(object sender, EventArgs e)
        {
            this.labelSetup.Image = MCTP.TallaLio.Properties.Resources.labelSetup2_Image;
        }

        private void labelSetup_MouseLeave(object sender, EventArgs e)
        {
            this.labelSetup.Image = MCTP.TallaLio.Properties.Resources.labelSetup_Image;
        }

        protected override void OnShown(EventArgs e)
        {
            // Places the caret after any prefilled username, with no text selected.
            this.txtUsername.SelectionLength = 0;
            this.txtUsername.SelectionStart = this.txtUsername.Text.Length;
            base.OnShown(e);
        }

        /// <summary>
        /// Index into the two combo box entries. The setter maps any value above 1 to 0, so a
        /// stored 2 or 5 picks entry 0. Values below 0 are passed on unchanged: -1 clears the
        /// selection and anything lower makes the ComboBox throw.
        /// </summary>
        private int ServerSelect
        {
            get
            {
                return this.comboBoxServer.SelectedIndex;
            }
            set
            {
                if (value > 1)
                {
                    this.comboBoxServer.SelectedIndex = 0;
                }
                else
                {
                    this.comboBoxServer.SelectedIndex = value;
                }
            }
        }

        private void BrokerLogin_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter on the form submits. The save logic below runs on every key press that reaches
            // this handler, not only on Enter.
            if (e.KeyChar == '\r')
            {
                this.CheckLogin();
            }
            if (!this.bl.checkUpdata && this.chkSaveName.Checked)
            {
                this.SaveUserName(this.chkSaveName.Checked);
            }
            else
            {
                this.SaveUserName(this.Result);
            }
        }

        private void BrokerLogin_Load(object sender, EventArgs e)
        {
            try
            {
                // Clears all three labels first, so that if a lookup throws part way through, the
                // labels not yet filled show empty text instead of the designer's fixed version
                // strings.
                this.labMainVer.Text = this.labOrderVer.Text = this.labDatafeedVer.Text = "";
                this.labOrderVer.Text = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
                string str = @"C:\Program Files\IxteTo\TallaLio MultiCharts64";
                // Reads the install root from the current user's registry key and keeps the fixed
                // default path when the key or its RootDirectory value is missing.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\IxteTo\TallaLio MultiCharts64"))
                    if (key != null) str = key.GetValue("RootDirectory", str).ToString();
                this.labMainVer.Text = FileVersionInfo.GetVersionInfo(Path.Combine(str, @"TallaLio MultiCharts64.exe")).FileVersion;
                this.labDatafeedVer.Text = FileVersionInfo.GetVersionInfo(Path.Combine(str, @"Datafeeds\Fenvivia\kwTallaLio64.dll")).FileVersion;
            }
            catch (Exception exception)
            {
                this.bl.WriteToLog("本機元件資訊取得失敗:" + exception.Message);
            }
            // Runs after the try block, so the version summary is logged even when the lookup
            // failed; in that case it holds empty strings.
            this.bl.WriteToLog("主程式:" + this.labMainVer.Text + " 行情元件:" + this.labDatafeedVer.Text + " 下單元件:" + this.labOrderVer.Text);
            this.pnlTest.BackgroundImage = MCTP.TallaLio.Properties.Resources.pnlTest_BackgroundImage;
            this.ZipMClog();
            base.Activate();
        }

        /// <summary>
        /// Matches the first stored connection's host against MainServerAddress: an equal value
        /// selects entry 0 and any other value selects entry 1. With no stored connections it
        /// selects 0 and adds and saves a default entry, so the next run finds one. Any exception
        /// is shown in a message box, not rethrown.
        /// </summary>
        private void RestoreServerSetting()
        {
            try
            {
                if (this.connParams.Count > 0)
                {
                    BrokerConnectionParam param1 = this.connParams[0];
                    if (param1.HostParam.CompareTo(this.MainServerAddress) == 0)
                    {
                        this.ServerSelect = 0;
                    }
                    else
                    {
                        this.ServerSelect = 1;
                    }
                }
                else
                {
                    this.ServerSelect = 0;
                    BrokerConnectionParam item = new BrokerConnectionParam(true, MCTP.TallaLio.Properties.Resources.MainServerAddress, "", "", this.MainServerAddress, "", "", "");
                    this.connParams.Add(item);
                    this.connParams.Save(this.CommonRegKey);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(this, exception.Message.ToString(), "lanviria MultiCharts");
            }
        }

        public bool ShowLoginDialog(out string rtnUsername, out string rtnPassword)
        {
            this.Result = false;
            this.Username = "";
            this.Password = "";
            // The saved server index is restored only when saving was enabled; otherwise the
            // constructor's choice from the connection parameters stands.
            this.txtUsername.Text = Settings.Default.LoginUserName;
            this.txtUsername.Select(this.txtUsername.Text.Length, 0);
            this.txtPassword.Text = "";
            this.chkSaveName.Checked = Settings.Default.CheckSaveState;
            if (Settings.Default.CheckSaveState)
                this.ServerSelect = Settings.Default.SeverSelect;
            // With a remembered name, focus starts in the password box; otherwise it starts in the
            // username box.
            if ((this.txtUsername.Text.Length > 0) && this.chkSaveName.Checked)
            {
                base.ActiveControl = this.txtPassword;
            }
            else
            {
                base.ActiveControl = this.txtUsername;
            }
            // Blocks until the form closes; Username, Password and Result have been set by then.
            this.ShowDialog();
            rtnUsername = this.Username;
            rtnPassword = this.Password;
            return this.Result;
        }

        /// <summary>
        /// Saves only when the box is checked and result is true, storing the name in upper case
        /// (for example "ab12" becomes "AB12") together with the server index. Any other case
        /// resets all three settings, so a failed or unchecked attempt forgets the saved name.
        /// </summary>
        private void SaveUserName(bool result)
        {
            if (this.chkSaveName.Checked && result)
            {
                Settings.Default.LoginUserName = this.txtUsername.Text.ToUpper();
                Settings.Default.CheckSaveState = this.chkSaveName.Checked;
                Settings.Default.SeverSelect = this.ServerSelect;
                Settings.Default.Save();
            }
            else
            {
                Settings.Default.LoginUserName = "";
                Settings.Default.CheckSaveState = false;
                Settings.Default.SeverSelect = 0;
                Settings.Default.Save();
            }
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            this.EnterCheckLogin(e.KeyCode);
        }

        private void txtUsername_KeyDown(object sender, KeyEventArgs e)
        {
            this.EnterCheckLogin(e.KeyCode);
        }

        /// <summary>
        /// Packs the Logs folder under the user's local app data into a zip in MCLogZip. The file
        /// is named with the current time down to the minute as twelve digits, so a second run in
        /// the same minute deletes and replaces the earlier archive. Inside the zip the entries sit
        /// under a folder with the same name. Directory creation and deletion happen outside the
        /// try block, so their exceptions are not caught here. Zip failures are logged through bl
        /// when present and shown in a message box.
        /// </summary>
        private void ZipMClog()
        {
            System.DateTime currentTime = System.DateTime.Now;
            string logPath = Path.Combine(Application.LocalUserAppDataPath.ToString(), "Logs");
            string packagePath = Path.Combine(Application.LocalUserAppDataPath.ToString(), "MCLogZip");
            string packageFile = Path.Combine(packagePath, string.Format("{0}.zip", currentTime.ToString("yyyyMMddHHmm")));

            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }
            if (!Directory.Exists(packagePath))
            {
                Directory.CreateDirectory(packagePath);
            }
            if (File.Exists(packageFile))
            {
                File.Delete(packageFile);
            }

            try
            {
                using (FileStream MS = new FileStream(packageFile, FileMode.OpenOrCreate))
                {
                    // Encoding.Default is used to encode entry names and the comment in the
                    // archive.
                    using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(Encoding.Default))
                    {
                        zip.AddDirectory(logPath, currentTime.ToString("yyyyMMddHHmm"));
                        zip.Comment = "This zip was created at " + System.DateTime.Now.ToString("G");

                        //儲存並關閉檔案
                        zip.Save(MS);
                    }
                }
            }
            catch (Exception ex)
            {
                if (bl != null)
                {
                    bl.WriteToLog("MultichartLog檔壓縮Exception:" + ex.Message);
                }
                MessageBox.Show("MultichartLog檔壓縮Exception:" + ex.Message, "華南MultiCharts");
            }
        }
    }
}
