/*
 * Holds a data feed's connection settings (two server endpoints, account credentials, alert
 * options) and stores them between runs. SaveToStorage serializes the object, encrypts it with a
 * fixed key into a file under the common application-data folder, and writes the refresh period
 * and account to the registry. LoadFromStorage reverses this, takes account and refresh from the
 * registry, and then calls GetAccessID. When the single sign-on flag kwaylogoncheck is set,
 * GetAccessID queries a web service and caches logon strings and per-connection server lists,
 * which Ip1, Port1, LogonString1 and their siblings then prefer over the configured values.
 * Vender2IpPort turns a vendor address string into ip, port and client ID, and EncryptUtil
 * supplies the repeating-key XOR and Base64 helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using ElsaVia;
using System.Net;
using System.Text;

namespace ElsaVia
{
    /// <summary>
    /// Instances are written through Utils.Serialize and read back through Utils.DeSerialize, so
    /// the fields of this class are what the settings file holds.
    /// </summary>
    [Serializable]
    public class ConnectionParams
    {
        /// <summary>
        /// Registry location for the refresh period, the SSO and TickLog flags and the account
        /// info, and the path passed to CodeLib.CheckVersion.
        /// </summary>
        private const string regPath = @"IxteTo\TallaLio MultiCharts64\DataFeeds\FENVIVIA\";
        public string contactcompany = "示範公司";
        public string contactcompanyinfo = "示範公司服務專線：00-0000-0000";
        /// <summary>
        /// Configured endpoint for connection 1. The main constructor ignores its ip, port and
        /// client arguments and derives these from VenderAddresses instead.
        /// </summary>
        public string ip1;
        public short port1;
        public string ip2;
        public short port2;
        public string account;
        public string pws;
        public string client1;
        public string client2;
        /// <summary>
        /// The constructor keeps it only within 1..1000 and uses 250 otherwise. LoadFromStorage
        /// later sets it directly from the registry value.
        /// </summary>
        public short refresh;

        public bool IsUptStatusLine;
        public short notifytime;
        public bool IsEmail;
        public bool IsSound;
        public bool IsSMS;

        public string mailid;
        public string mailpw;
        public string mailip;
        public short mailport;
        public bool IsSSL;
        public string soundpath;
        public string smsid;
        public string smspw;
        public string smsnumber;
        public string validsession;
        /// <summary>
        /// Lines of the form "first\tsecond\tthird" built from SERVER replies in GetAccessID. Ip1
        /// and Port1 look entries up by their first field.
        /// </summary>
        public string[] logonserverfromserver1;
        public string[] logonserverfromserver2;
        public string expirationdate;
        public string RFexpirationdate;
        /// <summary>
        /// Read from the registry "SSO" flag. It gates every override of endpoints and logon
        /// strings, and GetAccessID clears it when sign-on fails.
        /// </summary>
        public bool kwaylogoncheck;
        public bool ticklog;
        public bool IsTWMinute;
        public bool IsMinFromTick;
        private const string StoredDataFileName = "tallalio_settings.cfg";

        #region 接價面板資料來源選項
        public string SymbolFileName = "huanansymbollist.ini";
        /// <summary>
        /// '#' separates the connection-1 group from the connection-2 group. Each group is split on
        /// commas: the first item is a label, and every later item has the form "host:port|code".
        /// </summary>
        public const string DefVenderAddresses = "HN：示範公司,q1.quotes.example:443|HN,q2.quotes.example:443|HN,q5.quotes.example:443|HN#HN：範例廠商,cube01.feed.example:443|HN,cube02.feed.example:443|HN";
        public const string VenderTW = "HN：示範公司";
        public const string VenderPATS = "HN：範例廠商";        
        #endregion

        /// <summary>
        /// An empty value is replaced by DefVenderAddresses in the constructor and again after
        /// loading.
        /// </summary>
        public string VenderAddresses = "";

        /// <summary>
        /// Cached logon strings returned by the LogonString properties while SSO is on. GetAccessID
        /// fills them either from the INFO fields or from the last field of a failing RESULT line.
        /// </summary>
        private string logonstring1 = "";
        private string logonstring2 = "";
        private string logonstringdom1 = "";
        private string logonstringdom2 = "";
        private const string FutureFileName = "Dictionary.csv";
        /// <summary>
        /// Key CodeLib uses to encrypt and decrypt the settings file. Changing it makes existing
        /// files unreadable by LoadFromStorage, which then falls back to defaults.
        /// </summary>
        private const string pws_key = "SETTINGS_KEY_PLACEHOLDER";
        private const string pws_key_capitalfutures = "ACCOUNT_KEY_PLACEHOLDER_1";
        private const string pws_key_yuantafutures = "ACCOUNT_KEY_PLACEHOLDER_2";
        private const string pws_key_kgifutures = "ACCOUNT_KEY_PLACEHOLDER_3";
        private const string pws_key_renrarexfutures = "ACCOUNT_KEY_PLACEHOLDER_4";
        private const string pws_key_jihsunfutures = "ACCOUNT_KEY_PLACEHOLDER_5";
        private const string pws_key_concordfutures = "ACCOUNT_KEY_PLACEHOLDER_6";
        private const string pws_key_huananfutures = "ACCOUNT_KEY_PLACEHOLDER_7";
        /// <summary>
        /// Time of the last successful SSO refresh. MinValue makes the first GetAccessID call
        /// contact the service, and later calls refresh at most once an hour.
        /// </summary>
        private DateTime ssoaccess = DateTime.MinValue;

        /// <summary>
        /// With an empty vendor list the constructor falls back to DefVenderAddresses, so even the
        /// default object has endpoints.
        /// </summary>
        public ConnectionParams()
            : this("", "", "", 0, "", 0, 0, false, true, false, "", 0, false, false, false, "", "", "", 0, false, "", "", "", "", "")
        {

        }
        /// <summary>
        /// Forwards with empty client strings. Those are overwritten anyway from the vendor list.
        /// </summary>
        public ConnectionParams(string _account, string _pws, string _ip1, short _port1, string _ip2, short _port2, short _refresh, bool isUptStatusLine, bool isTWMinute, bool isMinFromTick,
                                string _venderAddresses, short _notifytime, bool _isEmail, bool _isSound, bool _isSMS, string _mailid , string _mailpw , string _mailip , short _mailport, bool isSSL, string _soundpath , string _smsid , string _smspw , string _smsnumber , string _validsession)
            : this(_account, _pws, _ip1, _port1, _ip2, _port2, _refresh, "", "", isUptStatusLine , isTWMinute , isMinFromTick ,
                  _venderAddresses, _notifytime, _isEmail, _isSound, _isSMS, _mailid, _mailpw, _mailip, _mailport, isSSL, _soundpath , _smsid , _smspw , _smsnumber , _validsession)
        {
        }
        /// <summary>
        /// The given ip and port are passed on, but the main constructor replaces them with the
        /// endpoints from the default vendor list.
        /// </summary>
        public ConnectionParams(string _ip, short _port, string _account, string _pws, short _refresh, bool isUptStatusLine, bool isTWMinute)
            : this(_account, _pws, _ip, _port, _ip, _port, _refresh, "", "", isUptStatusLine , isTWMinute , false , "", 0, false, false, false, "", "", "", 0, false, "", "", "", "", "")
        {
        }
        /// <summary>
        /// Copies only the values the main constructor takes. SSO state, cached logon strings,
        /// server lists, expiration dates and flags such as ticklog revert to their defaults, and
        /// the endpoints are derived again from VenderAddresses.
        /// </summary>
        public ConnectionParams(ConnectionParams _params)
            :this(_params.account, _params.pws, _params.ip1, _params.port1, _params.ip2, _params.port2,
                  _params.refresh, _params.client1, _params.client2,_params.IsUptStatusLine , _params.IsTWMinute ,_params.IsMinFromTick, _params.VenderAddresses,
                  _params.notifytime, _params.IsEmail, _params.IsSound, _params.IsSMS, _params.mailid, _params.mailpw, _params.mailip, _params.mailport, _params.IsSSL,
                  _params.soundpath, _params.smsid, _params.smspw, _params.smsnumber, _params.validsession
                  )
        { 
        }

        public ConnectionParams(string _account, string _pws, string _ip1, short _port1, string _ip2, short _port2, short _refresh, string _client1, string _client2, bool isUptStatusLine, bool isTWMinute, bool isMinFromTick, string _venderAddresses, short _notifytime, bool _isEmail, bool _isSound, bool _isSMS, string _mailid, string _mailpw, string _mailip, short _mailport, bool _isSSL,
                                  string _soundpath, string _smsid, string _smspw, string _smsnumber, string _validsession)
        {
            account = _account;
            pws = _pws;
            // For example, 0 gives 250, 1000 stays 1000, and 1001 gives 250.
            refresh = (_refresh >= 1 && _refresh <= 1000) ? _refresh : (short)250;
            IsUptStatusLine = isUptStatusLine;
            IsTWMinute = isTWMinute;
            IsMinFromTick = isMinFromTick;
            // A null vendor string throws here, because Trim is called before the empty check.
            VenderAddresses = _venderAddresses.Trim();
            if (string.IsNullOrEmpty(VenderAddresses))
                VenderAddresses = DefVenderAddresses;
            // serverID 0 selects the first address after the label in each group. With the default
            // list, connection 1 takes the first entry of the first group and connection 2 the
            // first entry of the second group.
            ConnectionParams.Vender2IpPort(VenderAddresses, 1, 0, out this.ip1, out this.port1, out this.client1);
            ConnectionParams.Vender2IpPort(VenderAddresses, 2, 0, out this.ip2, out this.port2, out this.client2);

            this.notifytime = _notifytime;
            this.IsEmail = _isEmail;
            this.IsSound = _isSound;
            this.IsSMS = _isSMS;

            this.mailid = _mailid;
            this.mailpw = _mailpw;
            this.mailip = _mailip;
            this.mailport = _mailport;
            this.IsSSL = _isSSL;
            this.soundpath = _soundpath;
            this.smsid = _smsid;
            this.smspw = _smspw;
            this.smsnumber = _smsnumber;
            this.validsession = _validsession;
        }

        public string LogString1
        {
            get
            {
                // Built from Ip1 and Port1, so the log shows the SSO-overridden endpoint when one
                // applies. The password is left out.
                return "Address=" + Ip1 + "; Port=" + Port1 + "; Account=" + Account + "; refresh period=" + this.refresh + ";";
            }
        }
        public string LogString2
        {
            get
            {
                return "Address=" + Ip2 + "; Port=" + Port2 + "; Account=" + Account + "; refresh period=" + this.refresh + ";";
            }
        }
        public string LogonString1
        {
            get
            {
                // The cached SSO string is used only if sign-on is on and a value was fetched.
                // Otherwise a tab-separated line is built; for example, account "AB-1", password
                // "p" and client "MHv1" give "ID=AB-1\tPwd=p\tClient=MHv1".
                if (kwaylogoncheck == true && string.IsNullOrEmpty(logonstring1) == false)
                {
                    return logonstring1;
                }
                return "ID="+ Account +"\t" +"Pwd="+ Pws + ((0 < Client1.Length) ? "\tClient=" + Client1 : "");
            }
        }
        public string LogonString2
        {
            get
            {
                if (kwaylogoncheck == true && string.IsNullOrEmpty(logonstring2) == false)
                {
                    return logonstring2;
                }
                return "ID=" + Account +"\t" +"Pwd="+ Pws + ((0 < Client2.Length) ? "\tClient=" + Client2 : "");
            }
        }

        public string LogonStringDOM1
        {
            get
            {
                if (kwaylogoncheck == true && string.IsNullOrEmpty(logonstringdom1) == false)
                {
                    return logonstringdom1;
                }
                // Same as LogonString1, but uses the derived DOM account name and the DOM cache
                // slot.
                return "ID=" + AccountDOM + "\t" + "Pwd=" + Pws + ((0 < Client1.Length) ? "\tClient=" + Client1 : "");
            }
        }
        public string LogonStringDOM2
        {
            get
            {
                if (kwaylogoncheck == true && string.IsNullOrEmpty(logonstringdom2) == false)
                {
                    return logonstringdom2;
                }
                return "ID=" + AccountDOM + "\t" + "Pwd=" + Pws + ((0 < Client2.Length) ? "\tClient=" + Client2 : "");
            }
        }

        public string Client1
        {
            get { return client1; }
        }
        public string Client2
        {
            get { return client2; }
        }

        public string Pws
        {
            get
            {
                return pws;
            }
        }
        public string Account
        {
            get
            {
                return account;
            }
        }
        public string AccountDOM
        {
            get
            {
                // This one account value is returned unchanged, without the DOM marker.
                if (account == "A000000001"){
                    return account;
                }
                string ret;
                // Inserts "DOM" before the last hyphen and keeps the hyphen. "12345-6" becomes
                // "12345DOM-6", and "12345" becomes "12345DOM". A null account throws.
                int intIndex = account.LastIndexOf('-');
                if (intIndex != -1)
                {
                    ret = account.Substring(0, intIndex) + "DOM" + account.Substring(intIndex, account.Length - intIndex);
                }
                else
                {
                    ret = account + "DOM";
                }
                return ret;
            }
        }
        public string Ip1
        {
            get
            {

                // Prefix match against the configured ip1: the first list entry that starts with
                // it and has a second tab field supplies the address. Null slots are skipped.
                if (kwaylogoncheck == true && logonserverfromserver1 != null)
                {
                    foreach (string str in logonserverfromserver1)
                    {
                        if (str != null && str.StartsWith(ip1))
                        {
                            string[] ipencode=str.Split('\t');
                            if (ipencode.Length > 1)
                            {
                                return ipencode[1];
                            }
                        }
                    }
                }
                return ip1;
            }
        }
        public string Ip2
        {
            get
            {

                if (kwaylogoncheck == true && logonserverfromserver2 != null)
                {
                    foreach (string str in logonserverfromserver2)
                    {
                        if (str != null && str.StartsWith(ip2))
                        {
                            string[] ipencode = str.Split('\t');
                            if (ipencode.Length > 1)
                            {
                                return ipencode[1];
                            }
                        }
                    }
                }
                return ip2;
            }
        }
        public short Port1
        {
            get
            {

                if (kwaylogoncheck == true && logonserverfromserver1 != null)
                {
                    foreach (string str in logonserverfromserver1)
                    {
                        if (str != null && str.StartsWith(ip1))
                        {
                            string[] ipencode = str.Split('\t');
                            if (ipencode.Length >2)
                            {
                                // The port comes from the third tab field of the first matching
                                // entry. Entries with fewer fields are passed over.
                                return ParseUtils.Toshort(ipencode[2]);
                            }
                        }
                    }
                }
                return port1;
            }
        }
        public short Port2
        {
            get
            {

                if (kwaylogoncheck == true && logonserverfromserver2 != null)
                {
                    foreach (string str in logonserverfromserver2)
                    {
                        if (str != null && str.StartsWith(ip2))
                        {
                            string[] ipencode = str.Split('\t');
                            if (ipencode.Length >2)
                            {
                                return ParseUtils.Toshort(ipencode[2]);
                            }
                        }
                    }
                }
                return port2;
            }
        }
        public string RegPath
        { get { return regPath; } }

        /// <summary>
        /// Registry key under which CodeLib stores the account and password.
        /// </summary>
        public string key
        { get { return pws_key_huananfutures; } }

        /// <summary>
        /// Any exception is caught and ignored, so a failed save gives no sign to the caller.
        /// </summary>
        public static void SaveToStorage(ConnectionParams connectionParams)
        {
             try
             {
                 byte[] bytes;
                 using (MemoryStream ms = new MemoryStream())
                 {
                     Utils.Serialize(connectionParams, ms);
                     bytes = ms.ToArray();
                 }
                 lock (bytes)
                 {
                     // Replaces the whole settings file with the encrypted serialized bytes.
                     File.WriteAllBytes(SettingsFileName, CodeLib.encrypt(bytes,pws_key));
                 }
                 // The refresh period is stored separately, and LoadFromStorage lets this registry
                 // value override the file's copy.
                 Utils.SaveToRegString(regPath, "RefreshPeriod", connectionParams.refresh.ToString());
                 CodeLib.SaveAccountInfo2Reg(connectionParams.RegPath, connectionParams.key, connectionParams.account, connectionParams.pws);
             }
             catch (Exception ee)
             {
             }
        }

        /// <summary>
        /// Signs on only when an account exists, a password is set and SSO is on, and only if the
        /// last success is more than an hour old. Connection 1 must succeed for both the plain and
        /// the DOM account; otherwise SSO is turned off and the properties fall back to configured
        /// values.
        /// </summary>
        public void GetAccessID()
        {
            if (Account != "")
            {
                if (Pws != "" && kwaylogoncheck == true)
                {
                    if ((DateTime.Now.Subtract(ssoaccess).TotalHours > 1))
                    {
                        // && short-circuits, so the DOM account is not tried when the plain
                        // account fails.
                        if (GetAccessID(Account, Pws, Client1, 1)
                            && GetAccessID(AccountDOM, Pws, Client1, 1)
                            )
                        {
                            // Connection-2 results are ignored. The timestamp is set even if these
                            // calls fail.
                            GetAccessID(Account, Pws, Client2, 2);
                            GetAccessID(AccountDOM, Pws, Client2, 2);
                            ssoaccess = DateTime.Now;
                        }
                        else
                        {
                            kwaylogoncheck = false;
                        }
                    }
                }
            }
            else
            {
                kwaylogoncheck = false;
            }
        }

        /// <summary>
        /// The first try uses Mainhttp while Utils.httpFlag is set and SecondHttp otherwise. Any
        /// failure retries once on SecondHttp, so with the flag cleared both tries go to the same
        /// host.
        /// </summary>
        public bool GetAccessID(string pID, string pPW, string pCLIENT, int pConnectionID)
        {
            if (GetAccessID(pID, pPW, pCLIENT, pConnectionID, Utils.httpFlag ? Utils.Mainhttp : Utils.SecondHttp))
            { return true; }
            {
                return GetAccessID(pID, pPW, pCLIENT, pConnectionID, Utils.SecondHttp);
            }
        }

        public bool GetAccessID(string pID, string pPW, string pCLIENT, int pConnectionID, string url)
        {
            try
            {
                // The transformed password is both a query field and the XOR key for the whole
                // payload.
                string encryptPW = CodeLib.encryptUTF8(pPW);
                string urlstr = "ctype=CL,id=" + pID + ",pwd=" + encryptPW + ",client=" + pCLIENT;
                byte[] byteURL = Utils.Big5String2Bytes(urlstr);

                byte[] byteXorKey = Utils.Big5String2Bytes(encryptPW);

                // The payload is XORed with the repeating key and then Base64-encoded. This step
                // returns false only if the encoding throws.
                if (EncryptUtil.XorToBase64String(byteURL, byteXorKey, out urlstr))
                {
                    // Username carries id@client@payload. The Base64 text is put in the query as
                    // it is.
                    Uri myUri = new Uri("http://" + url + "/DRMManager/http/MCExecute.aspx?Username=" + pID + "@" + pCLIENT + "@" + urlstr);
                    HttpWebRequest MyRequest = (HttpWebRequest)WebRequest.Create(myUri);
                    // 60-second timeout. A timeout raises WebException and ends in the handler
                    // below.
                    MyRequest.Timeout = 60 * 1000;

                    //Get Response Stream
                    HttpWebResponse MyResponse = (HttpWebResponse)MyRequest.GetResponse();
                    Stream sResponse = MyRequest.GetResponse().GetResponseStream();
                    StreamReader sr = new StreamReader(sResponse, System.Text.Encoding.GetEncoding("utf-8"));
                    urlstr = sr.ReadToEnd();
                    // '+' from Base64 may come back as a space or "%20", so both are turned back
                    // into '+' before decoding.
                    byte[] data = System.Convert.FromBase64String(urlstr.Replace(" ", "+").Replace("%20", "+"));
                    // The reply is XORed with the Big5 bytes of the account ID and then read as
                    // UTF-8.
                    byte[] bytekey = Utils.Big5String2Bytes(pID);
                    byte[] datankey = EncryptUtil.XorDecrypt(bytekey, data);
                    urlstr = System.Text.Encoding.UTF8.GetString(datankey);
                    sr.Close();
                    sResponse.Close();
                    MyRequest = null;
                    // An empty reply leaves the cached logon strings and server lists as they
                    // were.
                    if(urlstr=="")
                    {
                        return false;
                    }
                    // Lines are split on '\n' and fields on tab. The server array is two shorter
                    // than the line count, and slots not filled stay null.
                    string[] attrarray = urlstr.Split(new char[] { '\n' });
                    int iServerCount = 0;
                    string[] serveriparray = new string[attrarray.Length - 2];
                    foreach (string attr in attrarray)
                    {
                        string[] keypair = attr.Split(new char[] { '\u0009' });
                        if (keypair.Length > 1)
                        {
                            // Keys are compared without regard to case. Lines with no tab are
                            // skipped.
                            switch (keypair[0].ToUpper())
                            {
                                case "RESULT":
                                    // A non-SUCCESS result caches its last field in the matching
                                    // slot and returns before the server list is stored, so lines
                                    // after it are never read.
                                    if (keypair[1].ToUpper() != "SUCCESS")
                                    {
                                        // The "DOM" marker in the ID picks the DOM slot. This
                                        // matches the names AccountDOM produces.
                                        if (pID.Contains("DOM"))
                                        {
                                            if (pConnectionID == 1)
                                                logonstringdom1 = keypair[keypair.Length - 1];
                                            else
                                                logonstringdom2 = keypair[keypair.Length - 1];
                                        }
                                        else
                                        {
                                            if (pConnectionID == 1)
                                                logonstring1 = keypair[keypair.Length - 1];
                                            else
                                                logonstring2 = keypair[keypair.Length - 1];
                                        }
                                        return false;
                                    }
                                    break;
                                case "INFO":
                                    string idinfo ="";
                                    string clientinfo ="";
                                    string nameinfo ="";
                                    string cookieinfo ="";
                                    // Fields are picked by prefix, and a later match overwrites an
                                    // earlier one. Missing fields stay empty, so the cached string
                                    // may contain empty tab-separated parts.
                                    foreach (string item in keypair)
                                    {
                                        if (item.ToUpper().StartsWith("ID"))
                                        {
                                            idinfo = item;
                                        }
                                        if (item.ToUpper().StartsWith("CLIENT"))
                                        {
                                            clientinfo = item;
                                        }
                                        if (item.ToUpper().StartsWith("NAME"))
                                        {
                                            nameinfo = item;
                                        }
                                        if (item.ToUpper().StartsWith("COOKIE"))
                                        {
                                            cookieinfo = item;
                                        }
                                        if (item.ToUpper().StartsWith("EXPIRATIONDATE"))
                                        {
                                            // Keeps the text between '=' and the first space. For
                                            // example, "EXPIRATIONDATE=X Y" gives "X". Connection
                                            // 1 fills expirationdate and connection 2 fills
                                            // RFexpirationdate.
                                            if (pConnectionID == 1)
                                                expirationdate = item.Split(new char[]{'=',' '})[1];
                                            else
                                                RFexpirationdate = item.Split(new char[] { '=', ' ' })[1];
                                        }
                                    }
                                    if (pID.Contains("DOM"))
                                    {
                                        if (pConnectionID == 1)
                                            logonstringdom1 = idinfo + "\t" + clientinfo + "\t" + nameinfo + "\t" + cookieinfo;
                                        else
                                            logonstringdom2 = idinfo + "\t" + clientinfo + "\t" + nameinfo + "\t" + cookieinfo;
                                    }
                                    else
                                    {
                                        if (pConnectionID == 1)
                                            logonstring1 = idinfo + "\t" + clientinfo + "\t" + nameinfo + "\t" + cookieinfo;
                                        else
                                            logonstring2 = idinfo + "\t" + clientinfo + "\t" + nameinfo + "\t" + cookieinfo;
                                    }
                                    break;
                                case "SERVER":
                                    // Only lines with at least four fields are stored, as fields 1
                                    // to 3. The counter still advances for shorter lines, which
                                    // leaves a null slot.
                                    if (keypair.Length>3)
                                    {
                                        serveriparray[iServerCount] = keypair[1] + "\t" + keypair[2] + "\t" + keypair[3];
                                    }
                                    iServerCount++;
                                    break;
                            }
                        }
                    }
                    // The list for the connection is replaced even when the reply had no SERVER
                    // lines. In that case Ip and Port fall back to the configured values.
                    if (pConnectionID == 1)
                        logonserverfromserver1 = serveriparray;
                    if (pConnectionID == 2)
                        logonserverfromserver2 = serveriparray;
                    return true;
                }
            }
            catch (WebException we)
            {
                // A network error clears Utils.httpFlag, so later calls of the four-argument
                // overload start with SecondHttp. Other exceptions just return false.
                Utils.httpFlag = false;
                return false;
            }
            catch (Exception e)
            {
            }
            return false;

        }
        /// <summary>
        /// Uses only the part of the ID before the first hyphen, XOR-encodes it with a fixed key,
        /// queries a web service, and XOR-decodes the reply with the ID. For example, "A1-2" is
        /// sent as "A1", and the reply "SUCCESS|x" sets pRESULT to "A1|SUCCESS".
        /// </summary>
        public bool GetAccessID_YTCHINA(string pID, out string pRESULT)
        {
            pRESULT = "";
            try
            {
                pID = pID.Split(new char[] { '-' })[0];
                string result;
                byte[] byteURL = Utils.Big5String2Bytes(pID);
                byte[] byteXorKey = Utils.Big5String2Bytes("XOR_KEY_PLACEHOLDER");

                if (EncryptUtil.XorToBase64String(byteURL, byteXorKey, out result))
                {
                    Uri myUri = new Uri("https://www.broker-check.example/YTMCCHECK/YTMCCHECK.asmx/GETMCCHINAREGINFO?idno=" + result);
                    HttpWebRequest MyRequest = (HttpWebRequest)WebRequest.Create(myUri);
                    MyRequest.Timeout = 60 * 1000;

                    //Get Response Stream
                    HttpWebResponse MyResponse = (HttpWebResponse)MyRequest.GetResponse();
                    Stream sResponse = MyRequest.GetResponse().GetResponseStream();
                    StreamReader sr = new StreamReader(sResponse, System.Text.Encoding.GetEncoding("utf-8"));
                    result = sr.ReadToEnd();
                    XmlDocument xmlbasket = new XmlDocument();
                    // With no resolver set, parsing fetches no external DTDs or entities.
                    xmlbasket.XmlResolver = null;
                    xmlbasket.LoadXml(result);
                    // The payload is the text of the first <string> element. A reply without one
                    // throws, and the method returns false.
                    result = xmlbasket.GetElementsByTagName("string").Item(0).InnerText;
                    byte[] byteresult = System.Convert.FromBase64String(result.Replace(" ", "+").Replace("%20", "+"));
                    byteURL = Utils.Big5String2Bytes(pID);
                    byteresult =  EncryptUtil.XorDecrypt(byteURL, byteresult);
                    result = System.Text.Encoding.UTF8.GetString(byteresult);
                    sr.Close();
                    sResponse.Close();
                    MyRequest = null;
                    if (result.StartsWith("SUCCESS"))
                    {
                        //需要延後切換時間避免載入時第二次連線帳號被占用
                        pRESULT = string.Format("{0}|{1}", pID, result.Split('|')[0]);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
            }
            return false;

        }

        /// <summary>
        /// When the version check returns false, the file is read, creating it first if it is
        /// missing. Otherwise, or on any exception, a fresh default object is returned. Defaults
        /// pass an empty vendor list, so their endpoints come from DefVenderAddresses, not from the
        /// host given in the call.
        /// </summary>
        public static ConnectionParams LoadFromStorage()
        {
            try
            {
                if (CodeLib.CheckVersion(regPath, 20110303) == false)
                {
                    ConnectionParams c;
                    if (File.Exists(SettingsFileName) == false)
                    {
                        c = new ConnectionParams(
                        "", "", "quote.quotes.example", 443, "quote.quotes.example", 443, 250, "", "", true, true, false, "", 0, false, false, false, "", "", "", 0, false, "", "", "", "", "");
                        // On a first run the account saved in the registry is kept, and the save
                        // creates the file that is read next.
                        CodeLib.GetAccountInfoFromReg(c.RegPath, c.key, out c.account, out c.pws);
                        SaveToStorage(c);
                    }
                    byte[] bsettings = File.ReadAllBytes(SettingsFileName);
                    using (MemoryStream ms = new MemoryStream(CodeLib.decrypt(bsettings,pws_key )))
                    {
                        c = Utils.DeSerialize<ConnectionParams>(ms);
                        // Restores the default vendor list when the stored one is empty.
                        if (string.IsNullOrEmpty(c.VenderAddresses))
                            c.VenderAddresses = ConnectionParams.DefVenderAddresses;
                        // Account and password always come from the registry and override the
                        // file's copy.
                        CodeLib.GetAccountInfoFromReg(c.RegPath, c.key, out c.account, out c.pws);
                        string reg;
                        if (Utils.LoadFromRegString(regPath, "RefreshPeriod", out reg) && reg != "")
                        {
                            c.refresh = ParseUtils.Toshort(reg);
                        }
                        //判斷是否保持登入
                        Utils.LoadFromRegBool(regPath, "SSO", out c.kwaylogoncheck);
                        // Both flags keep their stored values only if LoadFromRegBool leaves them
                        // unchanged on failure. This is decided inside Utils.
                        Utils.LoadFromRegBool(regPath, "TickLog", out c.ticklog);
                        // May contact the sign-on service during load. This happens only when the
                        // SSO flag was just read as set.
                        c.GetAccessID();

                        // Saves again on every load, so the registry values read above are written
                        // back to the file.
                        SaveToStorage(c);
                        return c;
                    }
                }
                else
                {
                    return new ConnectionParams(
                        "", "", "quote.quotes.example", 443, "quote.quotes.example", 443, 250, "", "", true, true, false, "", 0, false, false, false, "", "", "", 0, false, "", "", "", "", "");
                }
            }
            catch
            {
                return new ConnectionParams(
                    "", "", "quote.quotes.example", 443, "quote.quotes.example", 443, 250, "", "", true, true, false, "", 0, false, false, false, "", "", "", 0, false, "", "", "", "", "");
            }
        }

        public override string ToString()
        {
            return "Account=" + Account + "; refresh period=" + this.refresh + ";";
        }

        public static string _get_dir_name()
        {
            // Application.CommonAppDataPath ends in a version folder. Taking its parent keeps the
            // path the same across versions, and the folder is created if it is missing.
            DirectoryInfo dir = new DirectoryInfo(Application.CommonAppDataPath);
            dir = dir.Parent;
            // With no parent the method returns an empty string, which makes the file names
            // relative to the working directory.
            if (dir != null) {
                if (!dir.Exists)
                {
                    dir.Create();
                }
                return dir.FullName;
            }
            else return string.Empty;
        }
        public static string SettingsFileName
        {
            get
            {
                // Mixed separators are fine here, because Windows accepts both '/' and '\'.
                return _get_dir_name() + @"/" + StoredDataFileName;
            }
        }
        public string SymbolListFileName
        {
            get
            {
                return _get_dir_name() + @"\Databases\" + SymbolFileName;
            }
        }
        public static string FutureListFileName
        {
            get
            {
                return _get_dir_name() + @"\Databases\" + FutureFileName;
            }
        }
        
        public bool IsEmpty()
        {
            // Checks Ip1 and Ip2, so an SSO-supplied endpoint counts as non-empty.
            if (this.Ip1.Length == 0) return true;
            if (this.Ip2.Length == 0) return true;

            return false;
        }
        /// <summary>
        /// 設置連線所需的序號
        /// </summary>
        /// <param name="connectionID"></param>
        /// <param name="client"></param>
        private void SetClient(int connectionID, string client)
        {
            if (connectionID == 1)
                this.client1 = client;
            else
                this.client2 = client;
        }
        /// <summary>
        /// The list needs a second '#' group when connectionID is not 1, and each group needs at
        /// least a label and one address. Otherwise indexing or the modulo throws.
        /// </summary>
        public static void Vender2IpPort(string serverList, int connectionID, int serverID, out string ip, out short port, out string client)
        {
            //Format Exsample = "Name1,IP1:Port1|Vender1,IP2:Port2|Vender1#Name2,IP3:Port3|Vender2,IP4:Port4|Vender2"
            string[] vaderaddress = serverList.Split('#');
            string[] serverAddresses;
            char[] separator = new char[] { ':', '|' };
            if (connectionID == 1)
                serverAddresses = vaderaddress[0].Split(',');
            else
                serverAddresses = vaderaddress[1].Split(',');

            // Skips the label at index 0 and wraps. With a label and three addresses, serverID 0
            // gives 1, 2 gives 3, and 3 wraps to 1.
            serverID = (serverID % (serverAddresses.Length-1)) +1;
            // An entry "h:443|HN" splits into "h", "443" and "HN", which gives client "MHv1" on
            // connection 1.
            string[] serverInfo = serverAddresses[serverID].Split(separator);
            ip = serverInfo[0];
            // A port that fails to parse leaves 0.
            short.TryParse(serverInfo[1], out port);
            client = GetServiceID(true, connectionID, serverInfo[2]);
        }
        /// <summary>
        /// With generate set, a vendor code maps to a client ID: connection 1 uses the short form
        /// and other connections use the form with 'F'. Unknown codes take the KW value. Without
        /// generate, the first two letters map back to a code.
        /// </summary>
        public static string GetServiceID(bool generate, int connectionID , string venderID) 
        {
            if (generate)
            {
                if (connectionID == 1)
                {
                    switch (venderID)
                    {
                        case "CF":
                            return "MKv1";
                        case "YT":
                            return "MYv1";
                        case "DC":
                            return "MCv1";
                        case "JS":
                            return "MJv1";
                        case "CH":
                            return "MOv1";
                        case "HN":
                            return "MHv1";
                        default:
                        case "KW":
                            return "MCv1";
                    }
                }
                switch (venderID)
                {
                    case "CF":
                        return "MKFv1";
                    case "YT":
                        return "MYFv1";
                    case "DC":
                        return "MDFv1";
                    case "JS":
                        return "MJFv1";
                    case "CH":
                        return "MOFv1";
                    case "HN":
                        return "MHFv1";
                    default:
                    case "KW":
                        return "MCFv1";
                }
            }
            else
            {
                // IDs shorter than two characters throw here. Prefixes MC, MD and any other
                // unknown prefix all map to KW.
                switch (venderID.Substring(0, 2))
                {
                    case "MK":
                        return "CF";
                    case "MY":
                        return "YT";
                    case "MJ":
                        return "JS";
                    case "MO":
                        return "CH";
                    case "MH":
                        return "HN";
                    default:
                    case "MC":
                        return "KW";
                }
            }
        }
    }
    #region 異或加密
    /// <summary>
    /// 異或加密
    /// </summary>
    public static class EncryptUtil
    {
        #region XOR
        /// <summary>
        /// 異或加密
        /// </summary>
        /// <param name="key">key不足content長度時循環使用</param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static byte[] XorEncrypt(byte[] key, byte[] content)
        {
            // The key repeats over the content. For example, key [1,2] and content [5,6,7] give
            // [4,4,6]. A null key or null content returns the content unchanged, and an empty key
            // with non-empty content throws DivideByZeroException.
            List<byte> buff = new List<byte>();
            if (key != null && content != null)
            {
                byte b;
                int k;
                for (int i = 0; i < content.Length; i++)
                {
                    k = i % key.Length;
                    b=(byte)(content[i] ^ key[k]);
                    buff.Add(b);
                }
            }
            else
            {
                return content;
            }
            return buff.ToArray();
        }
        /// <summary>
        /// key有跟內容加密一樣，才會解密，否則拿回來的是亂碼
        /// </summary>
        /// <param name="key"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static byte[] XorDecrypt(byte[] key, byte[] content)
        {
            // XOR undoes itself, so decryption is the same call. Note the order: key first,
            // content second.
            return XorEncrypt(key, content);
        }

        public static string BytesToString(byte[] data)
        {
            string ret = "";
            if (data != null)
            {
                // Code page 950 is Big5. Null input gives an empty string.
                Encoding eBig5 = Encoding.GetEncoding(950);

                if (eBig5 != null)
                {
                    ret = eBig5.GetString(data);
                }
            }
            return ret;
        }
        public static byte[] StringToBytes(string value)
        {
            byte[] data = null;
            if (value != null)
            {
                // Null input gives null, not an empty array.
                Encoding eBig5 = Encoding.GetEncoding(950);

                if (eBig5 != null)
                {
                    data = eBig5.GetBytes(value);
                }
            }
            return data;
        }


        /// <summary>
        /// The argument order is value then key, the reverse of XorEncrypt. A null key leaves the
        /// value un-XORed before Base64, and a null value makes the call return false with an empty
        /// result.
        /// </summary>
        public static bool XorToBase64String(byte[] value, byte[] key,out string result)
        {
            bool bRet = true;
            try
            {
                byte[] encrypt = XorEncrypt(key,value);
                result = System.Convert.ToBase64String(encrypt);
            }
            catch (Exception e)
            {
                result = "";
                bRet = false;
            }
            return bRet;
        }

        #endregion
    }
    #endregion
}
