/*
 * A settings dialog that holds four connection values (TCP address and port, HTTP address and
 * port) in one ConnectionParams object. The constructor loads them from the settings store, or
 * uses fixed local defaults, and then copies them into the text boxes. Apply copies the boxes back
 * into that object and writes them to the store. GetSettings returns the held values, converted to
 * SConnectionParams.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PrireVio
{
    #region BridaRo Plugin Form

    [Serializable]
    public class BridaRoSettings : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label_IP;
        private System.Windows.Forms.Label label_Port;
        private System.Windows.Forms.TextBox textBox_IP;
        private System.Windows.Forms.MaskedTextBox textBox_Port;
        private System.Windows.Forms.MaskedTextBox textBox_httpPort;
        private System.Windows.Forms.TextBox textBox_httpIP;
        private System.Windows.Forms.Label label_Port_http;
        private System.Windows.Forms.Label label_IP_http;
        private System.Windows.Forms.Button button_Apply;

        /// <summary>
        /// The one copy of the values that read, init, apply, save and GetSettings all share.
        /// </summary>
        private BridaRoServiceRef.ConnectionParams m_settings;

        public BridaRoSettings()
        {
            m_settings = new PrireVio.BridaRoServiceRef.ConnectionParams();
            InitializeComponent();
            this.read_settings();
            this.init_settings();
        }

        public SConnectionParams GetSettings()
        {
            // Returns only values last loaded or applied; unapplied edits in the boxes are not
            // included.
            return ConnParamsConverter.FromServiceParams(this.m_settings);
        }

        private void button_Apply_Click(object sender, EventArgs e)
        {
            // Apply runs before save so the store receives the edited values; a port that is empty,
            // not a number or above 65535 keeps the dialog open, and nothing is applied or saved.
            UInt16 port;
            if (!UInt16.TryParse(this.textBox_Port.Text, out port) || !UInt16.TryParse(this.textBox_httpPort.Text, out port))
                return;
            this.apply_setting();
            this.save_settings();
            this.DialogResult = DialogResult.OK;
        }

        private void init_settings()
        {
            this.textBox_IP.Text = this.m_settings.IP;
            this.textBox_Port.Text = this.m_settings.Port.ToString();
            this.textBox_httpIP.Text = this.m_settings.HttpIP;
            this.textBox_httpPort.Text = this.m_settings.HttpPort.ToString();
        }

        private void apply_setting()
        {
            this.m_settings.IP = this.textBox_IP.Text;
            // The click handler has checked both ports, so neither Parse throws.
            this.m_settings.Port = UInt16.Parse(this.textBox_Port.Text);
            this.m_settings.HttpIP = this.textBox_httpIP.Text;
            this.m_settings.HttpPort = UInt16.Parse(this.textBox_httpPort.Text);
        }

        /// <summary>
        /// No exception handling
        /// </summary>
        private void read_settings()
        {
            string[] vals = null;
            bool bFound = IxteTo.Utils.ReadSettings(new string[] { IxteTo.Utils.PropName_TCPAddress, 
                IxteTo.Utils.PropName_TCPPort, IxteTo.Utils.PropName_HttpAddress, 
                IxteTo.Utils.PropName_HttpPort }, out vals);
            // When the store lacks the keys, the defaults are localhost:5333 for TCP and
            // localhost:8333 for HTTP.
            if (!bFound)
            {
                this.m_settings.IP = "localhost";
                this.m_settings.Port = 5333;
                this.m_settings.HttpIP = "localhost";
                this.m_settings.HttpPort = 8333;
                return;
            } 

            // vals follows the order of the requested keys, so index 0..3 maps to TCP address, TCP
            // port, HTTP address, HTTP port.
            this.m_settings.IP = vals[0];
            UInt16 port;
            this.m_settings.Port = UInt16.TryParse(vals[1], out port) ? port : (UInt16)5333;
            this.m_settings.HttpIP = vals[2];
            this.m_settings.HttpPort = UInt16.TryParse(vals[3], out port) ? port : (UInt16)8333;
         }

        /// <summary>
        /// Saves the TCP and Http settings.
        /// </summary>
        private void save_settings()
        {
            // This key order must match both vals below and the order read_settings expects.
            string[] keys = new string[]{IxteTo.Utils.PropName_TCPAddress, 
                IxteTo.Utils.PropName_TCPPort, IxteTo.Utils.PropName_HttpAddress, 
                IxteTo.Utils.PropName_HttpPort};
            string[] vals = new string[] { this.m_settings.IP, this.m_settings.Port.ToString(), 
                this.m_settings.HttpIP, this.m_settings.HttpPort.ToString() };
            IxteTo.Utils.SaveSettings(keys, vals);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label_IP = new System.Windows.Forms.Label();
            this.label_Port = new System.Windows.Forms.Label();
            this.textBox_IP = new System.Windows.Forms.TextBox();
            this.textBox_Port = new System.Windows.Forms.MaskedTextBox();
            this.textBox_httpPort = new System.Windows.Forms.MaskedTextBox();
            this.textBox_httpIP = new System.Windows.Forms.TextBox();
            this.label_Port_http = new System.Windows.Forms.Label();
            this.label_IP_http = new System.Windows.Forms.Label();
            this.button_Apply = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_IP
            // 
            this.label_IP.AutoSize = true;
            this.label_IP.Location = new System.Drawing.Point(26, 17);
            this.label_IP.Name = "label_IP";
            this.label_IP.Size = new System.Drawing.Size(91, 13);
            this.label_IP.TabIndex = 0;
            this.label_IP.Text = "IP Address (TCP):";
            // 
            // label_Port
            // 
            this.label_Port.AutoSize = true;
            this.label_Port.Location = new System.Drawing.Point(25, 48);
            this.label_Port.Name = "label_Port";
            this.label_Port.Size = new System.Drawing.Size(59, 13);
            this.label_Port.TabIndex = 1;
            this.label_Port.Text = "Port (TCP):";
            // 
            // textBox_IP
            // 
            this.textBox_IP.Location = new System.Drawing.Point(135, 14);
            this.textBox_IP.Name = "textBox_IP";
            this.textBox_IP.Size = new System.Drawing.Size(127, 20);
            this.textBox_IP.TabIndex = 2;
            this.textBox_IP.Text = "127.0.0.1";
            // 
            // textBox_Port
            // 
            this.textBox_Port.BeepOnError = true;
            this.textBox_Port.Culture = new System.Globalization.CultureInfo("en-US");
            this.textBox_Port.Location = new System.Drawing.Point(135, 45);
            this.textBox_Port.Mask = "00000";
            this.textBox_Port.Name = "textBox_Port";
            this.textBox_Port.PromptChar = ' ';
            this.textBox_Port.RejectInputOnFirstFailure = true;
            this.textBox_Port.Size = new System.Drawing.Size(127, 20);
            this.textBox_Port.SkipLiterals = false;
            this.textBox_Port.TabIndex = 3;
            this.textBox_Port.Text = "5333";
            // 
            // textBox_httpPort
            // 
            this.textBox_httpPort.Location = new System.Drawing.Point(135, 118);
            this.textBox_httpPort.MaxLength = 5;
            this.textBox_httpPort.Name = "textBox_httpPort";
            this.textBox_httpPort.Size = new System.Drawing.Size(127, 20);
            this.textBox_httpPort.TabIndex = 7;
            this.textBox_httpPort.Text = "8333";
            // 
            // textBox_httpIP
            // 
            this.textBox_httpIP.Location = new System.Drawing.Point(135, 87);
            this.textBox_httpIP.Name = "textBox_httpIP";
            this.textBox_httpIP.Size = new System.Drawing.Size(127, 20);
            this.textBox_httpIP.TabIndex = 6;
            this.textBox_httpIP.Text = "127.0.0.1";
            // 
            // label_Port_http
            // 
            this.label_Port_http.AutoSize = true;
            this.label_Port_http.Location = new System.Drawing.Point(26, 121);
            this.label_Port_http.Name = "label_Port_http";
            this.label_Port_http.Size = new System.Drawing.Size(58, 13);
            this.label_Port_http.TabIndex = 5;
            this.label_Port_http.Text = "Port (Http):";
            // 
            // label_IP_http
            // 
            this.label_IP_http.AutoSize = true;
            this.label_IP_http.Location = new System.Drawing.Point(26, 90);
            this.label_IP_http.Name = "label_IP_http";
            this.label_IP_http.Size = new System.Drawing.Size(90, 13);
            this.label_IP_http.TabIndex = 4;
            this.label_IP_http.Text = "IP Address (Http):";
            // 
            // button_Apply
            // 
            this.button_Apply.DialogResult = System.Windows.Forms.DialogResult.None;
            this.button_Apply.Location = new System.Drawing.Point(186, 151);
            this.button_Apply.Name = "button_Apply";
            this.button_Apply.Size = new System.Drawing.Size(75, 23);
            this.button_Apply.TabIndex = 8;
            this.button_Apply.Text = "Apply";
            this.button_Apply.UseVisualStyleBackColor = true;
            this.button_Apply.Click += new System.EventHandler(this.button_Apply_Click);
            // 
            // BridaRoSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(299, 187);
            this.Controls.Add(this.button_Apply);
            this.Controls.Add(this.textBox_httpPort);
            this.Controls.Add(this.textBox_httpIP);
            this.Controls.Add(this.label_Port_http);
            this.Controls.Add(this.label_IP_http);
            this.Controls.Add(this.textBox_Port);
            this.Controls.Add(this.textBox_IP);
            this.Controls.Add(this.label_Port);
            this.Controls.Add(this.label_IP);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BridaRoSettings";
            this.ShowIcon = false;
            this.TopMost = true;
            this.Text = "BridaRo Connection Settings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }

    #endregion

}
