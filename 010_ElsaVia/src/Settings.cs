/*
 * Lets the user edit a ConnectionParams object. The constructor loads the object passed in into
 * the controls, and a successful save builds a new ConnectionParams, which the Params property
 * then returns. Both server lists travel as one string, split on '#' into a domestic part and an
 * international part. TransBackToVender parses each part into a vendor dictionary plus one shared
 * address list, and VenderToString writes them back out. The active tab's list box, the selected
 * combo item and that shared list must stay in step, so every add, move or delete edits one of
 * them and then copies it into the other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

using QuoteUtils;

namespace ElsaVia
{
    internal partial class Settings : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the settings passed in until a successful save replaces it with a newly built
        /// object.
        /// </summary>
        ConnectionParams m_params = null;

        /// <summary>
        /// Maps a domestic vendor key of the form code：name (full-width colon) to its server list.
        /// TransBackToVender gives every key the same TWVenderAddresses list object, so editing
        /// through any key edits that one list.
        /// </summary>
        Dictionary<string, List<string>> TWVenders = new Dictionary<string, List<string>>();

        /// <summary>
        /// The ordered domestic server entries, each in the form address:port|code. The domestic
        /// list box shows this list, and VenderToString writes it out.
        /// </summary>
        List<string> TWVenderAddresses = new List<string>();

        /// <summary>
        /// Same role as TWVenders for the international market, backed by PATSVenderAddresses.
        /// </summary>
        Dictionary<string, List<string>> PATSVenders = new Dictionary<string, List<string>>();

        List<string> PATSVenderAddresses = new List<string>();

        public Settings(ConnectionParams _params)
        {
            InitializeComponent();
            m_params = _params;
            // Must run after m_params is set, because it reads every value through Params.
            _init_control_values();
            this.Text = "華南MultiCharts行情設定";
            // Account and password are hidden, but their text still loads and is still passed to
            // the new ConnectionParams on save.
            Account.Visible = false;
            label3.Visible = false;
            Password.Visible = false;
            label4.Visible = false;

            Account.Location = new System.Drawing.Point(104, 125);
            label3.Location = new System.Drawing.Point(11, 135);
            Password.Location = new System.Drawing.Point(104, 155);
            label4.Location = new System.Drawing.Point(11, 163);

            // The refresh rate and minute options move up into the space left by the hidden
            // account rows.
            label5.Location = new System.Drawing.Point(11, 29);
            Refresh_period.Location = new System.Drawing.Point(104, 21);
            label6.Location = new System.Drawing.Point(182, 29);

            rbTWM.Location = new System.Drawing.Point(13, 56);
            chkIsMinFromTick.Location = new System.Drawing.Point(261, 57);
            rbINTLM.Location = new System.Drawing.Point(13, 76);
            chkIsUptStatusLine.Location = new System.Drawing.Point(13, 98);
            chkIsTWMinute.Location = new System.Drawing.Point(127, 98);
        }
        private void _init_control_values()
        {
            Account.Text = Params.Account;
            Password.Text = Params.Pws;
            Refresh_period.Text = Params.refresh.ToString();
            chkIsUptStatusLine.Checked = Params.IsUptStatusLine;
            chkIsTWMinute.Checked = Params.IsTWMinute;
            // Setting the radio buttons fires their CheckedChanged handlers, which also change
            // chkIsMinFromTick and chkIsTWMinute.
            rbTWM.Checked = Params.IsTWMinute;
            rbINTLM.Checked = !Params.IsTWMinute;
            // Runs after the radios so the stored tick option wins over what the handlers just
            // set. With international minutes the box is always checked: IsTWMinute false with
            // IsMinFromTick false still gives checked.
            chkIsMinFromTick.Checked = (rbINTLM.Checked || Params.IsMinFromTick);

            #region 通知設定
            // Rebuilds both server lists and both vendor combos from the stored combined string.
            WholeTransBackToVender(Params.VenderAddresses);
            NotifyTime.Text = Params.notifytime.ToString();
            chkIsEmail.Checked = Params.IsEmail;
            chkIsSound.Checked = Params.IsSound;
            chkIsSMS.Checked = Params.IsSMS;
            MailID.Text = Params.mailid;
            MailPW.Text = Params.mailpw;
            MailIP.Text = Params.mailip;
            MailPort.Text = Params.mailport.ToString();
            chkIsSSL.Checked = Params.IsSSL;
            SoundPath.Text = Params.soundpath;
            SMSid.Text = Params.smsid;
            SMSpw.Text = Params.smspw;
            SMSnumber.Text = Params.smsnumber;
            ValidSession.Text = Params.validsession;
            #endregion
        }

        private void WholeTransBackToVender(string wholeValue)
        {
            // Part 0 is domestic and part 1 is international. A string with no '#' leaves the
            // international list as it was.
            string[] whole = wholeValue.Split('#');
            TransBackToVender(whole[0], TWVenders, TWVenderAddresses, cbVendorTW);
            if (whole.Length > 1) TransBackToVender(whole[1], PATSVenders, PATSVenderAddresses, cbVendorPATS);
            // Only the active tab's list box is filled here; the other one fills when its tab is
            // selected.
            SetVenderToListBox();
        }

        /// <summary>
        /// Writes one market as its vendor keys joined by '@', followed by the first vendor's
        /// addresses, each after a comma. For example, key A：x with entries h1:443|A and h2:443|A
        /// gives A：x,h1:443|A,h2:443|A. The first vendor's list is the whole market list, because
        /// TransBackToVender gives every key one shared list.
        /// </summary>
        string VenderToString(Dictionary<string, List<string>> vender)
        {
            string value = "";
            bool isFirst = true;
            List<string> addrs = null;
            foreach (var vdr in vender.Keys)
            {
                if (!isFirst)
                {
                    value += "@";
                }
                else
                {
                    addrs = vender[vdr];
                    isFirst = false;
                }
                value += vdr;
            }
            for (int i = 0; addrs != null && i < addrs.Count; i++)
            {
                value += ",";
                value += addrs[i];
            }
            return value;
        }

        /// <summary>
        /// Checks the alert fields and, only if every check passes, builds a new ConnectionParams
        /// from the controls.
        /// </summary>
        bool _flush_control_values()
        {
            // Builds the combined string in the same domestic#international form that
            // WholeTransBackToVender reads.
            string value = VenderToString(TWVenders);
            short shIp1_port = 80; short.TryParse(txtPortTW.Text, out shIp1_port);
            short shIp2_port = 80; short.TryParse(txtPortPATS.Text, out shIp2_port);
            short shRefresh = 80; short.TryParse(Refresh_period.Text, out shRefresh);
            value += "#" + VenderToString(PATSVenders);
            string ip1;
            string id1;
            // Vender2IpPort receives the combined string, market 1 or 2 and index 0. Its out
            // values give the ip, port and id stored for each market, overwriting the port parsed
            // from the text box above.
            ConnectionParams.Vender2IpPort(value, 1, 0, out ip1, out shIp1_port, out id1);
            string ip2;
            string id2;
            ConnectionParams.Vender2IpPort(value, 2, 0, out ip2, out shIp2_port, out id2);
            // short.TryParse sets 0 when the text is empty, non-numeric or above 32767, so an
            // empty mail port or stall time is saved as 0.
            short mailport; short.TryParse(MailPort.Text, out mailport);
            short notifytime; short.TryParse(NotifyTime.Text, out notifytime);
            // For each ticked channel the fields are checked in a fixed order. The first empty one
            // gets a message and focus, and returning false leaves m_params unchanged.
            if (chkIsEmail.Checked)
            {
                if (String.IsNullOrEmpty(MailID.Text))
                {
                    MessageBox.Show("請輸入信箱帳戶", "異常通知設定");
                    MailID.Focus();
                    return false;
                }
                else if (String.IsNullOrEmpty(MailIP.Text))
                {
                    MessageBox.Show("請輸入SMTP伺服器", "異常通知設定");
                    MailIP.Focus();
                    return false;
                }
                else if (String.IsNullOrEmpty(MailPW.Text))
                {
                    MessageBox.Show("請輸入信箱密碼", "異常通知設定");
                    MailPW.Focus();
                    return false;
                }
                else if (String.IsNullOrEmpty(MailPort.Text))
                {
                    MessageBox.Show("請輸入埠號", "異常通知設定");
                    MailPort.Focus();
                    return false;
                }
            }
            // The SMS checks sit in the else branch, so they run whenever the sound check passes.
            if (chkIsSound.Checked && String.IsNullOrEmpty(SoundPath.Text))
            {
                MessageBox.Show("請輸入音效路徑", "異常通知設定");
                SoundPath.Focus();
                return false;
            }
            else if (chkIsSMS.Checked)
            {
                if (String.IsNullOrEmpty(SMSid.Text))
                {
                    MessageBox.Show("請輸入用戶帳號", "異常通知設定");
                    SMSid.Focus();
                    return false;
                }
                else if (String.IsNullOrEmpty(SMSnumber.Text))
                {
                    MessageBox.Show("請輸入傳訊手機", "異常通知設定");
                    SMSnumber.Focus();
                    return false;
                }
                else if (String.IsNullOrEmpty(SMSpw.Text))
                {
                    MessageBox.Show("請輸入用戶密碼", "異常通知設定");
                    SMSpw.Focus();
                    return false;
                }
            }
            m_params = new ConnectionParams(Account.Text, Password.Text, ip1, shIp1_port, ip2, shIp2_port, shRefresh, id1, id2,
                chkIsUptStatusLine.Checked, chkIsTWMinute.Checked, chkIsMinFromTick.Checked, value, notifytime,
                chkIsEmail.Checked, chkIsSound.Checked, chkIsSMS.Checked, MailID.Text, MailPW.Text, MailIP.Text,
                mailport, chkIsSSL.Checked, SoundPath.Text, SMSid.Text, SMSpw.Text, SMSnumber.Text, ValidSession.Text);
            return true;
        }

        /// <summary>
        /// Parses one market string of the form vendors,addr1,addr2, where the vendors field may
        /// hold several keys joined by '@'. The first comma field names vendors and every later
        /// non-empty field is an address. For example, A：x,h1:443|A,h2:443|A yields key A：x with
        /// the list [h1:443|A, h2:443|A].
        /// </summary>
        void TransBackToVender(string value, Dictionary<string, List<string>> vender, List<string> addresses, ComboBox cbAddresses)
        {
            cbAddresses.Items.Clear(); ;
            // The shared list is cleared in place, so keys already in vender keep pointing at the
            // refilled list.
            addresses.Clear();
            string[] para = value.Split(',');
            string[] venders;
            string currVender = "";
            // Any non-empty vendor field is replaced by a fixed vendor key chosen by the combo's
            // name, so each market ends up with one vendor.
            if (!String.IsNullOrEmpty(para[0]))
            {
                if (cbAddresses.Name == "cbVendorTW") para[0] = "HN：華南期貨";
                if (cbAddresses.Name == "cbVendorPATS") para[0] = "HN：凱衛資訊";
            }
            for (int i = 0; i < para.Length; i++)
            {
                if (!String.IsNullOrEmpty(para[i]))
                {
                    if (i == 0)
                    {
                        string[] vnames = para[i].Split('@');
                        foreach (var vname in vnames)
                        {
                            currVender = vname;
                            venders = currVender.Split('：');
                            // A name without exactly one full-width colon stops the loop, so later
                            // names in the same field are skipped.
                            if (venders.Length != 2) break;
                            if (!vender.ContainsKey(currVender))
                            {
                                // Every key gets this same list object, not a copy.
                                vender.Add(currVender, addresses);
                            }
                        }
                    }
                    else
                    {
                        addresses.Add(para[i]);
                    }
                }
            }
            // Items are KeyValuePair entries. Key shows the full vendor key, and Value holds the
            // code before the colon, which AddAddress appends to each new entry.
            cbAddresses.DisplayMember = "Key";
            cbAddresses.ValueMember = "Value";
            string first = "";
            foreach (var vd in vender.Keys)
            {
                venders = vd.Split('：');
                if (venders.Length != 2) break;
                if (first == "") first = vd;
                string s_address = venders[0];
                KeyValuePair<string, string> item = new KeyValuePair<string, string>(vd, s_address);
                cbAddresses.Items.Add(item);
            }
            // The first vendor is selected because AddAddress and SetListBoxToVender do nothing
            // without a selected item.
            if (cbAddresses.Items.Count > 0) cbAddresses.SelectedIndex = 0;
        }

        /// <summary>
        /// Replaces the list box contents with the list, in order. A null list or null list box
        /// leaves everything as it is.
        /// </summary>
        void SetAddresses(List<string> addresses, ListBox lbAddress)
        {
            if (addresses != null && lbAddress != null)
            {
                lbAddress.Items.Clear();
                foreach (string s in addresses)
                {
                    lbAddress.Items.Add(s);
                }
            }
        }

        void SetVenderToListBox()
        {
            List<string> addresses = null;
            ListBox lbAddress = null;
            // Tab 1 is the domestic server tab; any other tab, including the general and alert
            // tabs, refreshes the international list box.
            if (tabControl1.SelectedIndex == 1)
            {
                addresses = TWVenderAddresses;
                lbAddress = lbAddressTW;
            }
            else
            {
                addresses = PATSVenderAddresses;
                lbAddress = lbAddressPATS;
            }
            if (addresses != null)
                SetAddresses(addresses, lbAddress);
        }

        /// <summary>
        /// Copies the list box order back into the selected vendor's list. Because that list is the
        /// shared market list, this new order is what VenderToString saves.
        /// </summary>
        void SetListBoxToVender(ListBox lb)
        {
            try
            {
                Dictionary<string, List<string>> vender;
                ComboBox cb;
                if (tabControl1.SelectedIndex == 1)
                {
                    vender = TWVenders;
                    cb = cbVendorTW;
                }
                else
                {
                    vender = PATSVenders;
                    cb = cbVendorPATS;
                }
                if (cb.SelectedItem != null)
                {
                    KeyValuePair<string, string> kvp = (KeyValuePair<string, string>)cb.SelectedItem;
                    if (vender.ContainsKey(kvp.Key))
                    {
                        // The list is cleared in place rather than replaced, so it stays shared
                        // with the other keys and with the address field.
                        vender[kvp.Key].Clear();
                    }
                    for (int i = 0; i < lb.Items.Count; i++)
                    {
                        vender[kvp.Key].Add(lb.Items[i].ToString());
                    }
                }
            }
            catch (Exception exp) { }
        }

        void MoveAddress(ListBox lb, bool isUp)
        {
            // The list box is edited first and then copied to the list, so the list box is the
            // source of the new order.
            MoveSelectedListBoxItem(lb, isUp);
            SetListBoxToVender(lb);
        }

        /// <summary>
        /// Moves each selected item one place up or down, keeping the block's order and its
        /// selection. For example, moving up in [a,b,c,d] with b and c selected: removal leaves
        /// [a,d], b goes back at 0 and c at 1, giving [b,c,a,d].
        /// </summary>
        void MoveSelectedListBoxItem(ListBox lb, bool isUp)
        {
            List<KeyValuePair<int, object>> values = new List<KeyValuePair<int, object>>();
            int index;
            for (int i = 0; i < lb.SelectedIndices.Count; i++)
            {
                index = lb.SelectedIndices[i];
                values.Add(new KeyValuePair<int, object>(index, lb.Items[index]));
            }
            // Removal runs from the last selected index backwards so earlier indices stay valid.
            for (int i = lb.SelectedIndices.Count - 1; i > -1; i--)
            {
                index = lb.SelectedIndices[i];
                lb.Items.RemoveAt(index);
            }
            foreach (KeyValuePair<int, object> value in values)
            {
                if (isUp)
                {
                    if (value.Key > 0)
                    {
                        index = value.Key - 1;
                        // If the slot above holds an item already put back in this pass, the item
                        // keeps its place, so a block at the top stays put. With a and b selected
                        // in [a,b,c,d], both end at 0 and 1 unchanged.
                        if (lb.SelectedIndices.IndexOf(index) > -1)
                        {
                            index = value.Key;
                        }
                    }
                    else index = value.Key;
                }
                else
                {
                    // Count is taken after removal. With d selected in [a,b,c,d] the count is 3,
                    // and 3 is not less than 3, so d goes back at 3 and stays last.
                    if (value.Key < lb.Items.Count)
                        index = value.Key + 1;
                    else index = value.Key;
                }
                lb.Items.Insert(index, value.Value);
                lb.SetSelected(index, true);
            }
        }

        void DelSelectedListBoxItem(ListBox lb)
        {
            int index;
            // Deletes from the highest selected index down so that lower indices don't shift
            // before they are removed.
            for (int i = lb.SelectedIndices.Count - 1; i > -1; i--)
            {
                index = lb.SelectedIndices[i];
                lb.Items.RemoveAt(index);
            }
            SetListBoxToVender(lb);
        }

        /// <summary>
        /// Adds one entry address:port|code to the selected vendor of the active tab. It returns
        /// true only when the entry is added, which tells the caller to clear the input boxes. For
        /// example, " h1 " and "443" with code A give h1:443|A.
        /// </summary>
        bool AddAddress(string address, string port)
        {
            address = address.Trim();
            port = port.Trim();
            int intPort;
            bool isAdd = false;
            // The port must parse as an int and the trimmed address must be non-empty; the port's
            // range is not checked here.
            if (int.TryParse(port, out intPort) && !String.IsNullOrEmpty(address))
            {
                try
                {
                    Dictionary<string, List<string>> vender;
                    ComboBox cb;
                    if (tabControl1.SelectedIndex == 1)
                    {
                        vender = TWVenders;
                        cb = cbVendorTW;
                    }
                    else
                    {
                        vender = PATSVenders;
                        cb = cbVendorPATS;
                    }
                    if (cb.SelectedItem != null)
                    {
                        KeyValuePair<string, string> kvp = (KeyValuePair<string, string>)cb.SelectedItem;

                        string value = address + ":" + port + "|" + kvp.Value;
                        for (int i = 0; i < vender[kvp.Key].Count; i++)
                        {
                            // Duplicates are matched case-insensitively on the whole entry, so
                            // H1:443|A counts as h1:443|A.
                            if (value.ToLower() == vender[kvp.Key][i].ToLower())
                            {
                                MessageBox.Show("此位置已設定過!!!");
                                return isAdd;
                            }
                        }
                        vender[kvp.Key].Add(value);
                        // The entry went into the shared list, so refreshing the active list box
                        // from that list shows it at the end.
                        SetVenderToListBox();
                        isAdd = true;
                    }
                    else MessageBox.Show("請先選擇資訊源廠商!!!");
                }
                catch (Exception exp) { }
            }
            else
            {
                MessageBox.Show("請輸入正確位置及Port!!!");
            }
            return isAdd;
        }

        /// <summary>
        /// Read by the caller after the dialog closes. It returns the original object unless a save
        /// succeeded.
        /// </summary>
        public ConnectionParams Params
        {
            get { return m_params; }
        }

        private void button_ok_Click(object sender, EventArgs e)
        {
            // Close is called only when _flush_control_values returns true.
            if (_flush_control_values())
                Close();
        }

        private void button_cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnAddTW_Click(object sender, EventArgs e)
        {
            string address = txtAddressTW.Text;
            string port = txtPortTW.Text;
            bool isAdd = AddAddress(address, port);
            if (isAdd)
            {
                txtAddressTW.Text = "";
                txtPortTW.Text = "";
            }
        }

        private void cbVendorTW_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void btnMoveUpTW_Click(object sender, EventArgs e)
        {
            MoveAddress(lbAddressTW, true);
        }

        private void btnMoveDownTW_Click(object sender, EventArgs e)
        {
            MoveAddress(lbAddressTW, false);
        }

        private void btnDelTW_Click(object sender, EventArgs e)
        {
            DelSelectedListBoxItem(lbAddressTW);
        }

        private void btnAddPATS_Click(object sender, EventArgs e)
        {
            string address = txtAddressPATS.Text;
            string port = txtPortPATS.Text;
            bool isAdd = AddAddress(address, port);
            if (isAdd)
            {
                txtAddressPATS.Text = "";
                txtPortPATS.Text = "";
            }
        }

        private void cbVendorPATS_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void btnMoveUpPATS_Click(object sender, EventArgs e)
        {
            MoveAddress(lbAddressPATS, true);
        }

        private void btnMoveDownPATS_Click(object sender, EventArgs e)
        {
            MoveAddress(lbAddressPATS, false);
        }

        private void btnDelPATS_Click(object sender, EventArgs e)
        {
            DelSelectedListBoxItem(lbAddressPATS);
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each tab switch refills the matching list box from its market's list.
            SetVenderToListBox();
        }

        /// <summary>
        /// Resets every control to its default, but m_params stays unchanged until a save.
        /// </summary>
        private void btnDefault_Click(object sender, EventArgs e)
        {
            Account.Text = "";
            Password.Text = "";
            Refresh_period.Text = "250";
            chkIsUptStatusLine.Checked = true;
            chkIsTWMinute.Checked = true;

            rbTWM.Checked = true;
            rbINTLM.Checked = false;
            chkIsMinFromTick.Checked = false;
            // Rebuilds both markets from a fixed combined string in the format
            // WholeTransBackToVender reads, giving each market one vendor-tagged server list.
            WholeTransBackToVender("HN：華南期貨,q1.multicharts.com.tw:443|HN,q2.multicharts.com.tw:443|HN,q5.multicharts.com.tw:443|HN#HN：凱衛資訊,cube01.fenvivia.com.tw:443|HN,cube02.fenvivia.com.tw:443|HN");

            #region 通知設定
            // The empty stall time and mail port will be saved as 0 through short.TryParse.
            NotifyTime.Text = "";
            chkIsEmail.Checked = false;
            chkIsSound.Checked = false;
            chkIsSMS.Checked = false;
            MailID.Text = "";
            MailPW.Text = "";
            MailIP.Text = "";
            MailPort.Text = "";
            chkIsSSL.Checked = false;
            SoundPath.Text = "";
            SMSid.Text = "";
            SMSpw.Text = "";
            SMSnumber.Text = "";
            ValidSession.Text = "";
            #endregion
        }

        private void btnSoundPath_Click(object sender, EventArgs e)
        {
            OpenFileDialog opendialog = new OpenFileDialog();
            opendialog.Filter = "Audio Files (.wav)|*.wav";
            if (opendialog.ShowDialog() == DialogResult.OK)
            {
                SoundPath.Text = opendialog.FileName;
            }
        }

        /// <summary>
        /// Sends one test alert on every ticked channel using the current, unsaved field values. No
        /// fields are checked first, and an unparsable mail port is passed as 0.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            #region 測試通知
            short mailport; short.TryParse(MailPort.Text, out mailport);
            if (chkIsEmail.Checked)
            {
                Utils.SendEmail(MailID.Text, MailPW.Text, MailIP.Text, mailport, chkIsSSL.Checked, 1, "MC行情異常：", "凱衛行情警示測試");
            }
            if (chkIsSound.Checked)
            {
                Utils.PlayWAV(SoundPath.Text, false);
            }
            if (chkIsSMS.Checked)
            {
                Utils.SendSMS(SMSid.Text, SMSpw.Text, SMSnumber.Text, "凱衛行情警示測試");
            }
            #endregion
        }

        /// <summary>
        /// The domestic minute convention keeps the hidden chkIsTWMinute in step and resets
        /// tick-built minutes to off but editable.
        /// </summary>
        private void rbTWM_CheckedChanged(object sender, EventArgs e)
        {
            if (rbTWM.Checked)
            {
                chkIsTWMinute.Checked = true;
                chkIsMinFromTick.Enabled = true;
                chkIsMinFromTick.Checked = false;
            }
        }

        /// <summary>
        /// The international convention forces tick-built minutes on and disables the box, matching
        /// the rule in _init_control_values.
        /// </summary>
        private void rbINTLM_CheckedChanged(object sender, EventArgs e)
        {
            if (rbINTLM.Checked)
            {
                chkIsTWMinute.Checked = false;
                chkIsMinFromTick.Enabled = false;
                chkIsMinFromTick.Checked = true;

            }
        }

        /// <summary>
        /// Checks each ';'-separated session as HHMM-HHMM. On the first bad one it shows a message,
        /// clears the whole box and stops. For example, 0845-1345;1500-0500 fails on the second
        /// session, since 500 is not greater than 1500.
        /// </summary>
        private void ValidSession_Validating(object sender, EventArgs e)
        {
            string[] Sessions = ValidSession.Text.Split(';');
            foreach (string s in Sessions)
            {
                if (s.Length != 9 && s.Length != 0)
                {
                    MessageBox.Show("有效時段的格式為HHMM-HHMM，並以分號區格多個時段", "格式錯誤");
                    ValidSession.Text = "";
                    break;
                }
                if (s.Length == 0) continue;
                string[] se = s.Split('-');
                if (se.Length != 2)
                {
                    MessageBox.Show("有效時段的格式為HHMM-HHMM，並以分號區格多個時段", "格式錯誤");
                    ValidSession.Text = "";
                    break;
                }
                int start, end;
                if (se[0].Length != 4 || se[1].Length != 4
                    || !int.TryParse(se[0], NumberStyles.None, CultureInfo.InvariantCulture, out start)
                    || !int.TryParse(se[1], NumberStyles.None, CultureInfo.InvariantCulture, out end))
                {
                    MessageBox.Show("有效時段的格式為HHMM-HHMM，並以分號區格多個時段", "格式錯誤");
                    ValidSession.Text = "";
                    break;
                }
                else if (end <= start)
                {
                    MessageBox.Show("結束時段需大於開始時段", "格式錯誤");
                    ValidSession.Text = "";
                    break;
                }
                foreach (string g in se)
                {
                    // Hours up to 24 and minutes up to 60 are accepted, so 2400 and 0060 both
                    // pass.
                    if (int.Parse(g.Substring(0, 2)) > 24 || int.Parse(g.Substring(2, 2)) > 60)
                    {
                        MessageBox.Show("有效時段的格式為HHMM-HHMM，並以分號區格多個時段", "格式錯誤");
                        ValidSession.Text = "";
                        return;
                    }
                }
            }
        }
    }
}
