using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ElsaVia
{
    internal partial class Settings
    {
        private IContainer components = null;
        private Button button_ok;
        private TextBox Account;
        private Label label3;
        private TextBox Password;
        private Label label4;
        private TextBox Refresh_period;
        private Label label5;
        private CheckBox chkIsUptStatusLine;
        private CheckBox chkIsTWMinute;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private Label label6;
        private Button btnDelTW;
        private Button btnMoveDownTW;
        private Button btnMoveUpTW;
        private ComboBox cbVendorTW;
        private Label label7;
        private Button btnAddTW;
        private Label label1;
        private TextBox txtAddressTW;
        private TextBox txtPortTW;
        private Label label2;
        private Button btnDelPATS;
        private Button btnMoveDownPATS;
        private Button btnMoveUpPATS;
        private ComboBox cbVendorPATS;
        private Label label8;
        private Button btnAddPATS;
        private Label label9;
        private TextBox txtAddressPATS;
        private TextBox txtPortPATS;
        private Label label10;
        private Button button_cancel;
        private ListBox lbAddressTW;
        private ListBox lbAddressPATS;
        private Button btnDefault;
        private TabPage tabPage4;
        private TextBox MailID;
        private Label label12;
        private TextBox MailPW;
        private TextBox MailPort;
        private TextBox MailIP;
        private CheckBox chkIsSSL;
        private Label label17;
        private Label label16;
        private Label label15;
        private TextBox NotifyTime;
        private Label label18;
        private GroupBox groupBox1;
        private CheckBox chkIsSMS;
        private CheckBox chkIsSound;
        private CheckBox chkIsEmail;
        private GroupBox groupBox2;
        private Label label11;
        private TextBox SoundPath;
        private Button btnSoundPath;
        private GroupBox groupBox3;
        private Label label19;
        private Label label14;
        private Label label13;
        private MaskedTextBox SMSpw;
        private TextBox SMSid;
        private TextBox SMSnumber;
        private LinkLabel linkLabel1;
        private Button button1;
        private CheckBox chkIsMinFromTick;
        private RadioButton rbINTLM;
        private RadioButton rbTWM;
        private TextBox ValidSession;
        private Label label20;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.button_ok = new System.Windows.Forms.Button();
            this.Account = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.Password = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.Refresh_period = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.chkIsUptStatusLine = new System.Windows.Forms.CheckBox();
            this.chkIsTWMinute = new System.Windows.Forms.CheckBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.rbINTLM = new System.Windows.Forms.RadioButton();
            this.rbTWM = new System.Windows.Forms.RadioButton();
            this.chkIsMinFromTick = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.lbAddressTW = new System.Windows.Forms.ListBox();
            this.btnDelTW = new System.Windows.Forms.Button();
            this.btnMoveDownTW = new System.Windows.Forms.Button();
            this.btnMoveUpTW = new System.Windows.Forms.Button();
            this.cbVendorTW = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.btnAddTW = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtAddressTW = new System.Windows.Forms.TextBox();
            this.txtPortTW = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.lbAddressPATS = new System.Windows.Forms.ListBox();
            this.btnDelPATS = new System.Windows.Forms.Button();
            this.btnMoveDownPATS = new System.Windows.Forms.Button();
            this.btnMoveUpPATS = new System.Windows.Forms.Button();
            this.cbVendorPATS = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.btnAddPATS = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.txtAddressPATS = new System.Windows.Forms.TextBox();
            this.txtPortPATS = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.SMSpw = new System.Windows.Forms.MaskedTextBox();
            this.SMSid = new System.Windows.Forms.TextBox();
            this.SMSnumber = new System.Windows.Forms.TextBox();
            this.label19 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.SoundPath = new System.Windows.Forms.TextBox();
            this.btnSoundPath = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.chkIsSMS = new System.Windows.Forms.CheckBox();
            this.chkIsSound = new System.Windows.Forms.CheckBox();
            this.chkIsEmail = new System.Windows.Forms.CheckBox();
            this.ValidSession = new System.Windows.Forms.TextBox();
            this.NotifyTime = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.MailPort = new System.Windows.Forms.TextBox();
            this.label17 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.chkIsSSL = new System.Windows.Forms.CheckBox();
            this.MailID = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.MailPW = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.MailIP = new System.Windows.Forms.TextBox();
            this.label20 = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.button_cancel = new System.Windows.Forms.Button();
            this.btnDefault = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_ok
            // 
            this.button_ok.AutoSize = true;
            this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_ok.Location = new System.Drawing.Point(285, 316);
            this.button_ok.Name = "button_ok";
            this.button_ok.Size = new System.Drawing.Size(75, 32);
            this.button_ok.TabIndex = 91;
            this.button_ok.Text = "儲存";
            this.button_ok.UseVisualStyleBackColor = true;
            this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
            // 
            // Account
            // 
            this.Account.Location = new System.Drawing.Point(104, 19);
            this.Account.Name = "Account";
            this.Account.Size = new System.Drawing.Size(149, 22);
            this.Account.TabIndex = 11;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 29);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(77, 12);
            this.label3.TabIndex = 5;
            this.label3.Text = "使用者帳號：";
            // 
            // Password
            // 
            this.Password.Location = new System.Drawing.Point(104, 49);
            this.Password.Name = "Password";
            this.Password.PasswordChar = '*';
            this.Password.Size = new System.Drawing.Size(149, 22);
            this.Password.TabIndex = 12;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(11, 57);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(77, 12);
            this.label4.TabIndex = 7;
            this.label4.Text = "使用者密碼：";
            // 
            // Refresh_period
            // 
            this.Refresh_period.Location = new System.Drawing.Point(104, 77);
            this.Refresh_period.Name = "Refresh_period";
            this.Refresh_period.Size = new System.Drawing.Size(72, 22);
            this.Refresh_period.TabIndex = 13;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(11, 85);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(98, 24);
            this.label5.TabIndex = 13;
            this.label5.Text = "畫面更新速度：";
            // 
            // chkIsUptStatusLine
            // 
            this.chkIsUptStatusLine.AutoSize = true;
            this.chkIsUptStatusLine.Checked = true;
            this.chkIsUptStatusLine.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIsUptStatusLine.Location = new System.Drawing.Point(13, 154);
            this.chkIsUptStatusLine.Name = "chkIsUptStatusLine";
            this.chkIsUptStatusLine.Size = new System.Drawing.Size(108, 16);
            this.chkIsUptStatusLine.TabIndex = 14;
            this.chkIsUptStatusLine.Text = "更新狀態列資訊";
            this.chkIsUptStatusLine.UseVisualStyleBackColor = true;
            // 
            // chkIsTWMinute
            // 
            this.chkIsTWMinute.AutoSize = true;
            this.chkIsTWMinute.Checked = true;
            this.chkIsTWMinute.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIsTWMinute.Location = new System.Drawing.Point(127, 154);
            this.chkIsTWMinute.Name = "chkIsTWMinute";
            this.chkIsTWMinute.Size = new System.Drawing.Size(72, 16);
            this.chkIsTWMinute.TabIndex = 15;
            this.chkIsTWMinute.Text = "台灣分線";
            this.chkIsTWMinute.UseVisualStyleBackColor = true;
            this.chkIsTWMinute.Visible = false;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Location = new System.Drawing.Point(13, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(449, 298);
            this.tabControl1.TabIndex = 16;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.rbINTLM);
            this.tabPage1.Controls.Add(this.rbTWM);
            this.tabPage1.Controls.Add(this.chkIsMinFromTick);
            this.tabPage1.Controls.Add(this.label6);
            this.tabPage1.Controls.Add(this.chkIsTWMinute);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.chkIsUptStatusLine);
            this.tabPage1.Controls.Add(this.Account);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.Refresh_period);
            this.tabPage1.Controls.Add(this.label5);
            this.tabPage1.Controls.Add(this.Password);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(441, 272);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "一般設定";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // rbINTLM
            // 
            this.rbINTLM.AutoSize = true;
            this.rbINTLM.Location = new System.Drawing.Point(13, 132);
            this.rbINTLM.Name = "rbINTLM";
            this.rbINTLM.Size = new System.Drawing.Size(242, 16);
            this.rbINTLM.TabIndex = 18;
            this.rbINTLM.Text = "國際分線歸法，10:45 = 10:44:00 ~ 10:44:59";
            this.rbINTLM.UseVisualStyleBackColor = true;
            this.rbINTLM.CheckedChanged += new System.EventHandler(this.rbINTLM_CheckedChanged);
            // 
            // rbTWM
            // 
            this.rbTWM.AutoSize = true;
            this.rbTWM.Checked = true;
            this.rbTWM.Location = new System.Drawing.Point(13, 112);
            this.rbTWM.Name = "rbTWM";
            this.rbTWM.Size = new System.Drawing.Size(242, 16);
            this.rbTWM.TabIndex = 17;
            this.rbTWM.TabStop = true;
            this.rbTWM.Text = "台灣分線歸法，10:45 = 10:44:01 ~ 10:45:00";
            this.rbTWM.UseVisualStyleBackColor = true;
            this.rbTWM.CheckedChanged += new System.EventHandler(this.rbTWM_CheckedChanged);
            // 
            // chkIsMinFromTick
            // 
            this.chkIsMinFromTick.AutoSize = true;
            this.chkIsMinFromTick.Checked = true;
            this.chkIsMinFromTick.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIsMinFromTick.Location = new System.Drawing.Point(261, 113);
            this.chkIsMinFromTick.Name = "chkIsMinFromTick";
            this.chkIsMinFromTick.Size = new System.Drawing.Size(89, 16);
            this.chkIsMinFromTick.TabIndex = 16;
            this.chkIsMinFromTick.Text = "用tick組分線";
            this.chkIsMinFromTick.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(182, 85);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(149, 12);
            this.label6.TabIndex = 14;
            this.label6.Text = "＊可設定1~1000，愈小愈快";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.lbAddressTW);
            this.tabPage2.Controls.Add(this.btnDelTW);
            this.tabPage2.Controls.Add(this.btnMoveDownTW);
            this.tabPage2.Controls.Add(this.btnMoveUpTW);
            this.tabPage2.Controls.Add(this.cbVendorTW);
            this.tabPage2.Controls.Add(this.label7);
            this.tabPage2.Controls.Add(this.btnAddTW);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.txtAddressTW);
            this.tabPage2.Controls.Add(this.txtPortTW);
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(441, 272);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "台灣行情伺服器";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // lbAddressTW
            // 
            this.lbAddressTW.FormattingEnabled = true;
            this.lbAddressTW.ItemHeight = 12;
            this.lbAddressTW.Location = new System.Drawing.Point(10, 90);
            this.lbAddressTW.Name = "lbAddressTW";
            this.lbAddressTW.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbAddressTW.Size = new System.Drawing.Size(327, 124);
            this.lbAddressTW.TabIndex = 28;
            // 
            // btnDelTW
            // 
            this.btnDelTW.Location = new System.Drawing.Point(360, 182);
            this.btnDelTW.Name = "btnDelTW";
            this.btnDelTW.Size = new System.Drawing.Size(75, 32);
            this.btnDelTW.TabIndex = 27;
            this.btnDelTW.Text = "刪除";
            this.btnDelTW.UseVisualStyleBackColor = true;
            this.btnDelTW.Click += new System.EventHandler(this.btnDelTW_Click);
            // 
            // btnMoveDownTW
            // 
            this.btnMoveDownTW.Location = new System.Drawing.Point(360, 134);
            this.btnMoveDownTW.Name = "btnMoveDownTW";
            this.btnMoveDownTW.Size = new System.Drawing.Size(75, 32);
            this.btnMoveDownTW.TabIndex = 26;
            this.btnMoveDownTW.Text = "下移";
            this.btnMoveDownTW.UseVisualStyleBackColor = true;
            this.btnMoveDownTW.Click += new System.EventHandler(this.btnMoveDownTW_Click);
            // 
            // btnMoveUpTW
            // 
            this.btnMoveUpTW.Location = new System.Drawing.Point(360, 83);
            this.btnMoveUpTW.Name = "btnMoveUpTW";
            this.btnMoveUpTW.Size = new System.Drawing.Size(75, 32);
            this.btnMoveUpTW.TabIndex = 25;
            this.btnMoveUpTW.Text = "上移";
            this.btnMoveUpTW.UseVisualStyleBackColor = true;
            this.btnMoveUpTW.Click += new System.EventHandler(this.btnMoveUpTW_Click);
            // 
            // cbVendorTW
            // 
            this.cbVendorTW.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbVendorTW.FormattingEnabled = true;
            this.cbVendorTW.Location = new System.Drawing.Point(89, 52);
            this.cbVendorTW.Name = "cbVendorTW";
            this.cbVendorTW.Size = new System.Drawing.Size(149, 20);
            this.cbVendorTW.TabIndex = 23;
            this.cbVendorTW.SelectedIndexChanged += new System.EventHandler(this.cbVendorTW_SelectedIndexChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(8, 55);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(80, 12);
            this.label7.TabIndex = 17;
            this.label7.Text = "服務商/券商：";
            // 
            // btnAddTW
            // 
            this.btnAddTW.Location = new System.Drawing.Point(360, 15);
            this.btnAddTW.Name = "btnAddTW";
            this.btnAddTW.Size = new System.Drawing.Size(75, 32);
            this.btnAddTW.TabIndex = 24;
            this.btnAddTW.Text = "新增";
            this.btnAddTW.UseVisualStyleBackColor = true;
            this.btnAddTW.Click += new System.EventHandler(this.btnAddTW_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 12);
            this.label1.TabIndex = 12;
            this.label1.Text = "伺服器位址：";
            // 
            // txtAddressTW
            // 
            this.txtAddressTW.Location = new System.Drawing.Point(89, 20);
            this.txtAddressTW.Name = "txtAddressTW";
            this.txtAddressTW.Size = new System.Drawing.Size(149, 22);
            this.txtAddressTW.TabIndex = 21;
            // 
            // txtPortTW
            // 
            this.txtPortTW.Location = new System.Drawing.Point(286, 20);
            this.txtPortTW.Name = "txtPortTW";
            this.txtPortTW.Size = new System.Drawing.Size(51, 22);
            this.txtPortTW.TabIndex = 22;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(244, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 14;
            this.label2.Text = "埠號：";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.lbAddressPATS);
            this.tabPage3.Controls.Add(this.btnDelPATS);
            this.tabPage3.Controls.Add(this.btnMoveDownPATS);
            this.tabPage3.Controls.Add(this.btnMoveUpPATS);
            this.tabPage3.Controls.Add(this.cbVendorPATS);
            this.tabPage3.Controls.Add(this.label8);
            this.tabPage3.Controls.Add(this.btnAddPATS);
            this.tabPage3.Controls.Add(this.label9);
            this.tabPage3.Controls.Add(this.txtAddressPATS);
            this.tabPage3.Controls.Add(this.txtPortPATS);
            this.tabPage3.Controls.Add(this.label10);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(441, 272);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "國際行情伺服器";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // lbAddressPATS
            // 
            this.lbAddressPATS.FormattingEnabled = true;
            this.lbAddressPATS.ItemHeight = 12;
            this.lbAddressPATS.Location = new System.Drawing.Point(10, 90);
            this.lbAddressPATS.Name = "lbAddressPATS";
            this.lbAddressPATS.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbAddressPATS.Size = new System.Drawing.Size(327, 124);
            this.lbAddressPATS.TabIndex = 38;
            // 
            // btnDelPATS
            // 
            this.btnDelPATS.Location = new System.Drawing.Point(360, 182);
            this.btnDelPATS.Name = "btnDelPATS";
            this.btnDelPATS.Size = new System.Drawing.Size(75, 32);
            this.btnDelPATS.TabIndex = 37;
            this.btnDelPATS.Text = "刪除";
            this.btnDelPATS.UseVisualStyleBackColor = true;
            this.btnDelPATS.Click += new System.EventHandler(this.btnDelPATS_Click);
            // 
            // btnMoveDownPATS
            // 
            this.btnMoveDownPATS.Location = new System.Drawing.Point(360, 134);
            this.btnMoveDownPATS.Name = "btnMoveDownPATS";
            this.btnMoveDownPATS.Size = new System.Drawing.Size(75, 32);
            this.btnMoveDownPATS.TabIndex = 36;
            this.btnMoveDownPATS.Text = "下移";
            this.btnMoveDownPATS.UseVisualStyleBackColor = true;
            this.btnMoveDownPATS.Click += new System.EventHandler(this.btnMoveDownPATS_Click);
            // 
            // btnMoveUpPATS
            // 
            this.btnMoveUpPATS.Location = new System.Drawing.Point(360, 83);
            this.btnMoveUpPATS.Name = "btnMoveUpPATS";
            this.btnMoveUpPATS.Size = new System.Drawing.Size(75, 32);
            this.btnMoveUpPATS.TabIndex = 35;
            this.btnMoveUpPATS.Text = "上移";
            this.btnMoveUpPATS.UseVisualStyleBackColor = true;
            this.btnMoveUpPATS.Click += new System.EventHandler(this.btnMoveUpPATS_Click);
            // 
            // cbVendorPATS
            // 
            this.cbVendorPATS.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbVendorPATS.FormattingEnabled = true;
            this.cbVendorPATS.Location = new System.Drawing.Point(89, 52);
            this.cbVendorPATS.Name = "cbVendorPATS";
            this.cbVendorPATS.Size = new System.Drawing.Size(149, 20);
            this.cbVendorPATS.TabIndex = 33;
            this.cbVendorPATS.SelectedIndexChanged += new System.EventHandler(this.cbVendorPATS_SelectedIndexChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(8, 55);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(80, 12);
            this.label8.TabIndex = 17;
            this.label8.Text = "服務商/券商：";
            // 
            // btnAddPATS
            // 
            this.btnAddPATS.Location = new System.Drawing.Point(360, 15);
            this.btnAddPATS.Name = "btnAddPATS";
            this.btnAddPATS.Size = new System.Drawing.Size(75, 32);
            this.btnAddPATS.TabIndex = 34;
            this.btnAddPATS.Text = "新增";
            this.btnAddPATS.UseVisualStyleBackColor = true;
            this.btnAddPATS.Click += new System.EventHandler(this.btnAddPATS_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(6, 30);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(77, 12);
            this.label9.TabIndex = 12;
            this.label9.Text = "伺服器位址：";
            // 
            // txtAddressPATS
            // 
            this.txtAddressPATS.Location = new System.Drawing.Point(89, 20);
            this.txtAddressPATS.Name = "txtAddressPATS";
            this.txtAddressPATS.Size = new System.Drawing.Size(149, 22);
            this.txtAddressPATS.TabIndex = 31;
            // 
            // txtPortPATS
            // 
            this.txtPortPATS.Location = new System.Drawing.Point(286, 20);
            this.txtPortPATS.Name = "txtPortPATS";
            this.txtPortPATS.Size = new System.Drawing.Size(51, 22);
            this.txtPortPATS.TabIndex = 32;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(244, 30);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(41, 12);
            this.label10.TabIndex = 14;
            this.label10.Text = "埠號：";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.button1);
            this.tabPage4.Controls.Add(this.groupBox3);
            this.tabPage4.Controls.Add(this.groupBox2);
            this.tabPage4.Controls.Add(this.chkIsSMS);
            this.tabPage4.Controls.Add(this.chkIsSound);
            this.tabPage4.Controls.Add(this.chkIsEmail);
            this.tabPage4.Controls.Add(this.ValidSession);
            this.tabPage4.Controls.Add(this.NotifyTime);
            this.tabPage4.Controls.Add(this.groupBox1);
            this.tabPage4.Controls.Add(this.label20);
            this.tabPage4.Controls.Add(this.label18);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(441, 272);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "異常通知設定";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(352, 9);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 56;
            this.button1.Text = "測試";
            this.button1.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.linkLabel1);
            this.groupBox3.Controls.Add(this.SMSpw);
            this.groupBox3.Controls.Add(this.SMSid);
            this.groupBox3.Controls.Add(this.SMSnumber);
            this.groupBox3.Controls.Add(this.label19);
            this.groupBox3.Controls.Add(this.label14);
            this.groupBox3.Controls.Add(this.label13);
            this.groupBox3.Location = new System.Drawing.Point(9, 189);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(424, 67);
            this.groupBox3.TabIndex = 52;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "簡訊通知設定";
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(272, 47);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(84, 12);
            this.linkLabel1.TabIndex = 55;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "www.smsgo.com";
            // 
            // SMSpw
            // 
            this.SMSpw.Location = new System.Drawing.Point(77, 37);
            this.SMSpw.Name = "SMSpw";
            this.SMSpw.PasswordChar = '*';
            this.SMSpw.Size = new System.Drawing.Size(179, 22);
            this.SMSpw.TabIndex = 54;
            // 
            // SMSid
            // 
            this.SMSid.Location = new System.Drawing.Point(77, 12);
            this.SMSid.Name = "SMSid";
            this.SMSid.Size = new System.Drawing.Size(179, 22);
            this.SMSid.TabIndex = 53;
            // 
            // SMSnumber
            // 
            this.SMSnumber.Location = new System.Drawing.Point(343, 12);
            this.SMSnumber.Name = "SMSnumber";
            this.SMSnumber.Size = new System.Drawing.Size(75, 22);
            this.SMSnumber.TabIndex = 55;
            this.SMSnumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(8, 44);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(65, 12);
            this.label19.TabIndex = 2;
            this.label19.Text = "用戶密碼：";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(272, 22);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(65, 12);
            this.label14.TabIndex = 1;
            this.label14.Text = "傳訊手機：";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(8, 22);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(65, 12);
            this.label13.TabIndex = 0;
            this.label13.Text = "用戶帳號：";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.SoundPath);
            this.groupBox2.Controls.Add(this.btnSoundPath);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Location = new System.Drawing.Point(9, 143);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(424, 43);
            this.groupBox2.TabIndex = 51;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "聲音通知設定";
            // 
            // SoundPath
            // 
            this.SoundPath.Location = new System.Drawing.Point(77, 15);
            this.SoundPath.Name = "SoundPath";
            this.SoundPath.Size = new System.Drawing.Size(251, 22);
            this.SoundPath.TabIndex = 51;
            // 
            // btnSoundPath
            // 
            this.btnSoundPath.Location = new System.Drawing.Point(343, 15);
            this.btnSoundPath.Name = "btnSoundPath";
            this.btnSoundPath.Size = new System.Drawing.Size(75, 23);
            this.btnSoundPath.TabIndex = 52;
            this.btnSoundPath.Text = "選取";
            this.btnSoundPath.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnSoundPath.UseVisualStyleBackColor = true;
            this.btnSoundPath.Click += new System.EventHandler(this.btnSoundPath_Click);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(6, 24);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(65, 12);
            this.label11.TabIndex = 46;
            this.label11.Text = "音效路徑：";
            // 
            // chkIsSMS
            // 
            this.chkIsSMS.AutoSize = true;
            this.chkIsSMS.Location = new System.Drawing.Point(272, 14);
            this.chkIsSMS.Name = "chkIsSMS";
            this.chkIsSMS.Size = new System.Drawing.Size(78, 16);
            this.chkIsSMS.TabIndex = 44;
            this.chkIsSMS.Text = "簡訊  通知";
            this.chkIsSMS.UseVisualStyleBackColor = true;
            // 
            // chkIsSound
            // 
            this.chkIsSound.AutoSize = true;
            this.chkIsSound.Location = new System.Drawing.Point(217, 14);
            this.chkIsSound.Name = "chkIsSound";
            this.chkIsSound.Size = new System.Drawing.Size(48, 16);
            this.chkIsSound.TabIndex = 43;
            this.chkIsSound.Text = "聲音";
            this.chkIsSound.UseVisualStyleBackColor = true;
            // 
            // chkIsEmail
            // 
            this.chkIsEmail.AutoSize = true;
            this.chkIsEmail.Location = new System.Drawing.Point(159, 14);
            this.chkIsEmail.Name = "chkIsEmail";
            this.chkIsEmail.Size = new System.Drawing.Size(51, 16);
            this.chkIsEmail.TabIndex = 42;
            this.chkIsEmail.Text = "Email";
            this.chkIsEmail.UseVisualStyleBackColor = true;
            // 
            // ValidSession
            // 
            this.ValidSession.Location = new System.Drawing.Point(73, 38);
            this.ValidSession.Name = "ValidSession";
            this.ValidSession.Size = new System.Drawing.Size(270, 22);
            this.ValidSession.TabIndex = 45;
            this.ValidSession.Validating += new System.ComponentModel.CancelEventHandler(this.ValidSession_Validating);
            // 
            // NotifyTime
            // 
            this.NotifyTime.Location = new System.Drawing.Point(73, 9);
            this.NotifyTime.Name = "NotifyTime";
            this.NotifyTime.Size = new System.Drawing.Size(34, 22);
            this.NotifyTime.TabIndex = 41;
            this.NotifyTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.MailPort);
            this.groupBox1.Controls.Add(this.label17);
            this.groupBox1.Controls.Add(this.label15);
            this.groupBox1.Controls.Add(this.chkIsSSL);
            this.groupBox1.Controls.Add(this.MailID);
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.MailPW);
            this.groupBox1.Controls.Add(this.label16);
            this.groupBox1.Controls.Add(this.MailIP);
            this.groupBox1.Location = new System.Drawing.Point(9, 68);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(424, 72);
            this.groupBox1.TabIndex = 47;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Email通知設定";
            // 
            // MailPort
            // 
            this.MailPort.Location = new System.Drawing.Point(262, 38);
            this.MailPort.Name = "MailPort";
            this.MailPort.Size = new System.Drawing.Size(29, 22);
            this.MailPort.TabIndex = 49;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(221, 48);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(41, 12);
            this.label17.TabIndex = 26;
            this.label17.Text = "埠號：";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(6, 23);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(65, 12);
            this.label15.TabIndex = 24;
            this.label15.Text = "信箱帳戶：";
            // 
            // chkIsSSL
            // 
            this.chkIsSSL.AutoSize = true;
            this.chkIsSSL.Location = new System.Drawing.Point(301, 44);
            this.chkIsSSL.Name = "chkIsSSL";
            this.chkIsSSL.Size = new System.Drawing.Size(123, 16);
            this.chkIsSSL.TabIndex = 50;
            this.chkIsSSL.Text = "需要安全連線(SSL)";
            this.chkIsSSL.UseVisualStyleBackColor = true;
            // 
            // MailID
            // 
            this.MailID.Location = new System.Drawing.Point(77, 13);
            this.MailID.Name = "MailID";
            this.MailID.Size = new System.Drawing.Size(138, 22);
            this.MailID.TabIndex = 46;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(6, 48);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(65, 12);
            this.label12.TabIndex = 11;
            this.label12.Text = "信箱密碼：";
            // 
            // MailPW
            // 
            this.MailPW.Location = new System.Drawing.Point(77, 38);
            this.MailPW.Name = "MailPW";
            this.MailPW.PasswordChar = '*';
            this.MailPW.Size = new System.Drawing.Size(138, 22);
            this.MailPW.TabIndex = 47;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(221, 23);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(82, 12);
            this.label16.TabIndex = 25;
            this.label16.Text = "SMTP伺服器：";
            // 
            // MailIP
            // 
            this.MailIP.Location = new System.Drawing.Point(309, 13);
            this.MailIP.Name = "MailIP";
            this.MailIP.Size = new System.Drawing.Size(109, 22);
            this.MailIP.TabIndex = 48;
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(15, 44);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(53, 12);
            this.label20.TabIndex = 27;
            this.label20.Text = "有效時段";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(15, 15);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(137, 12);
            this.label18.TabIndex = 27;
            this.label18.Text = "行情暫停　　　　秒發出";
            // 
            // button_cancel
            // 
            this.button_cancel.Location = new System.Drawing.Point(383, 316);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(75, 32);
            this.button_cancel.TabIndex = 92;
            this.button_cancel.Text = "取消";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
            // 
            // btnDefault
            // 
            this.btnDefault.Location = new System.Drawing.Point(23, 316);
            this.btnDefault.Name = "btnDefault";
            this.btnDefault.Size = new System.Drawing.Size(75, 32);
            this.btnDefault.TabIndex = 93;
            this.btnDefault.Text = "回復預設值";
            this.btnDefault.UseVisualStyleBackColor = true;
            this.btnDefault.Click += new System.EventHandler(this.btnDefault_Click);
            // 
            // Settings
            // 
            this.AcceptButton = this.button_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(473, 360);
            this.Controls.Add(this.btnDefault);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.button_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Settings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "凱衛數據源登入設定";
            this.TopMost = true;
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
