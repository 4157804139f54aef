/*
 * Keeps an account, password and last-logon date in a per-user registry subkey, AES-encrypted
 * under a key and IV taken from an MD5 hash of a password string, and relays data-feed
 * notifications to listeners through a channel. The save methods split a comma-separated key and
 * encrypt each main value with its first part, and store extra copies of the date under each
 * further part. Most readers decrypt with that same first part, while three readers instead cut
 * fixed character ranges from an unsplit key. Every registry method opens
 * HKEY_CURRENT_USER\SOFTWARE and creates the named subkey if it is absent, so even a read can
 * leave an empty subkey behind. SupplierSink holds whichever listeners its constructor received
 * and wraps each notification in a delegate posted to the channel, doing nothing for listeners
 * that were not supplied.
 */
using System;

using brireDexProxyInterop;
using kwTallaLio64ProxyInterop;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ElsaVia
{
    /// <summary>
    /// All members are static; encrypt and decrypt round-trip only when given the same password
    /// string, because both build the key and IV the same way.
    /// </summary>
    class CodeLib
    {
        /// <summary>
        /// ¥Œ•›¥X
        /// </summary>
        /// <param name="_secretContent">≠nŒœ•›¥X™∫ ∏ÍÆ∆</param>
        /// <param name="_pwd">œ•›¥X®œ•Œ™∫√—≠∏</param>
        /// <returns></returns>
        public static byte[] encrypt(byte[] _secretContent, string _pwd)
        {
            byte[] content = _secretContent;

            // The password is hashed as UTF-8 bytes, so the same text always gives the same
            // 16-byte digest.
            byte[] m_pKey = System.Text.Encoding.UTF8.GetBytes(_pwd);

            //Generate Key for Encrypt
            System.Security.Cryptography.MD5CryptoServiceProvider MD5_Provider = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // The 16-byte digest is passed below as both the 128-bit AES key and the 16-byte IV;
            // decrypt must derive both the same way.
            byte[] m_pKey2 = MD5_Provider.ComputeHash(m_pKey);

            System.Security.Cryptography.RijndaelManaged AESEncrypt = new System.Security.Cryptography.RijndaelManaged();
            System.Security.Cryptography.ICryptoTransform Encryptor = AESEncrypt.CreateEncryptor(m_pKey2, m_pKey2);//Encrypt string
            // With the RijndaelManaged defaults (CBC, PKCS7 padding, 16-byte block) the output is
            // the input length rounded up to the next multiple of 16, plus a full block when it is
            // already aligned: 5 bytes give 16 and 16 bytes give 32.
            byte[] ct = Encryptor.TransformFinalBlock(content, 0, content.Length);
			return ct;
        }

        /// <summary>
        /// Returns a one-way MD5 digest of the UTF-8 bytes as 32 uppercase hex characters, not
        /// ciphertext, so the text cannot be recovered from it.
        /// </summary>
        public static string encryptUTF8(string value_)
        {
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] bytValue_ = System.Text.Encoding.UTF8.GetBytes(value_);
            byte[] bytHash_ = md5.ComputeHash(bytValue_);
            string sTemp_ = "";
            for (int i = 0; i < bytHash_.Length; i++)
            {
                // ToString("X") drops leading zeros, so PadLeft keeps two digits per byte: 0x0A
                // becomes "0A", not "A", and the result stays 32 characters.
                sTemp_ += bytHash_[i].ToString("X").PadLeft(2, '0');
            }
            return sTemp_;

        }

        /// <summary>
        /// Same digest as encryptUTF8 but over code page 950 (Big5) bytes; ASCII text hashes the
        /// same in both, while other characters give different digests.
        /// </summary>
        public static string encryptBIG5(string value_)
        {
            System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] bytValue_ = System.Text.Encoding.GetEncoding(950).GetBytes(value_);

            byte[] bytHash_ = md5.ComputeHash(bytValue_);
            string sTemp_ = "";
            for (int i = 0; i < bytHash_.Length; i++)
            {
                sTemp_ += bytHash_[i].ToString("X").PadLeft(2, '0');
            }
            return sTemp_;

        }

        /// <summary>
        /// ∏—•X
        /// </summary>
        /// <param name="byte_ciphertext">≠n∏—•X™∫ ∏ÍÆ∆</param>
        /// <param name="_pwd">∏—•X®œ•Œ™∫√—≠∏</param>
        /// <returns></returns>
        public static byte[] decrypt(byte[] byte_ciphertext, string _pwd)
        {
            // Key and IV are rebuilt exactly as in encrypt; with a different password or altered
            // bytes, padding removal typically fails and TransformFinalBlock throws a
            // CryptographicException that this method does not catch.
            byte[] m_pKey = System.Text.Encoding.UTF8.GetBytes(_pwd);

            //Generate Key for Decrypt
            System.Security.Cryptography.MD5CryptoServiceProvider MD5_Provider = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] m_pKey2 = MD5_Provider.ComputeHash(m_pKey);

            System.Security.Cryptography.RijndaelManaged AESEncrypt = new System.Security.Cryptography.RijndaelManaged();
            System.Security.Cryptography.ICryptoTransform Decryptor = AESEncrypt.CreateDecryptor(m_pKey2, m_pKey2);//Decrypt string
            byte[] ct = Decryptor.TransformFinalBlock(byte_ciphertext, 0, byte_ciphertext.Length);
            return ct;
        }

        /// <summary>
        /// º˛•ÛÆ◊¨d®˙™©•ª
        /// </summary>
        /// <param name="path">¡fß∫ª˘¶Ú</param>
        /// <param name="versionno">≠n•‰ƒÊ™p©Û™©•ª•D</param>
        /// <returns>true/false true=µ•©Û¶b≠n∂i•ÛÆ◊™©•ª†Fmaster,false=¶Ë∂§•ÛÆ◊∞Ú ‚Ω–¨d÷£ ≠ªy™ÊÆ”≤’¶X•D∞Ï©w  µ•©Û•D∞Ï©w¶Ïßì∂}©Ò•D∞Ï©w®o∫‚ÆÅ§X•D∞Ï©w¶‚ßy¶Íµ•</returns>
        public static bool CheckVersion(string path, long versionno)
        {
            // Any exception, such as a missing SOFTWARE key or a failure while parsing, becomes
            // false instead of reaching the caller.
            try
            {
                // Despite the variable name, this is HKEY_CURRENT_USER, so each Windows user has
                // separate values.
                RegistryKey localmachine = Registry.CurrentUser;
                // SOFTWARE is opened writable because CreateSubKey creates the path subkey when it
                // is missing, so a version check on a fresh user leaves an empty subkey.
                using (RegistryKey software = localmachine.OpenSubKey("SOFTWARE", true))
                using (RegistryKey regkey = software.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    // True only when a Version value exists and parses to at least versionno: a
                    // stored 5 checked against 3 gives true, and against 7 gives false.
                    if (regkey.GetValue("Version") is object && ParseUtils.Toint(regkey.GetValue("Version").ToString()) >= versionno)
                        return true;
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ¿x¶s§‚°X≠˚≠È®ÏWindowsªPªı∑√®Ï™∫¶r¶Í
        /// </summary>
        /// <param name="path">¡fß∫ª˘¶Ú</param>
        /// <param name="account">±b∏π</param>
        /// <param name="password">√—≠∏</param>
        public static void SaveAccountInfo2Reg(string path, string key, string account, string password, string date)
        {
            // Errors are shown in a message box and swallowed, so the caller cannot tell whether
            // anything was saved.
            try
            {
                // key is comma-separated: the first part encrypts account, password and date, and
                // parts two to four, when present, each encrypt an extra copy of the date; "a,b"
                // writes only one extra copy.
                string[] encryptKey = key.Split(',');
                // Encoding.Default is the ANSI code page on .NET Framework and UTF-8 on .NET Core,
                // so the readers must run under the same encoding to get the same text back.
                byte[] byteAccount = System.Text.Encoding.Default.GetBytes(account);
                byte[] bytePassword = System.Text.Encoding.Default.GetBytes(password);
                byte[] byteDate = System.Text.Encoding.Default.GetBytes(date);

                RegistryKey localmachine = Registry.CurrentUser;
                using (RegistryKey software = localmachine.OpenSubKey("SOFTWARE", true))
                using (RegistryKey regkey = software.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    // Values are stored as REG_BINARY ciphertext, and the readers accept stored
                    // data only when it comes back as a byte array.
                    regkey.SetValue("Account", encrypt(byteAccount, encryptKey[0]), RegistryValueKind.Binary);
                    regkey.SetValue("Password", encrypt(bytePassword, encryptKey[0]), RegistryValueKind.Binary);
                    regkey.SetValue("LastLogonDate", encrypt(byteDate, encryptKey[0]), RegistryValueKind.Binary);
                    // Each extra value holds the same date encrypted under its own key part, so it
                    // can be decrypted with that part alone.
                    if (encryptKey.Length > 1)
                        regkey.SetValue("CAPITALfutures", encrypt(byteDate, encryptKey[1]), RegistryValueKind.Binary);
                    if (encryptKey.Length > 2)
                        regkey.SetValue("YUANTAfutures", encrypt(byteDate, encryptKey[2]), RegistryValueKind.Binary);
                    if (encryptKey.Length > 3)
                        regkey.SetValue("KGIfutures", encrypt(byteDate, encryptKey[3]), RegistryValueKind.Binary);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// ¿x¶s§‚°X≠˚≠È®ÏWindowsªPªı∑√®Ï™∫¶r¶Í
        /// </summary>
        /// <param name="path">¡fß∫ª˘¶Ú</param>
        /// <param name="account">±b∏π</param>
        /// <param name="password">√—≠∏</param>
        public static void SaveAccountInfo2Reg(string path, string key, string account, string password)
        {
            // Same as the five-argument overload but writes only account and password; any stored
            // date values are left unchanged.
            try
            {
                // Only the first comma-separated part is used here; any further parts are ignored.
                string[] encryptKey = key.Split(',');
                byte[] byteAccount = System.Text.Encoding.Default.GetBytes(account);
                byte[] bytePassword = System.Text.Encoding.Default.GetBytes(password);

                RegistryKey localmachine = Registry.CurrentUser;
                using (RegistryKey software = localmachine.OpenSubKey("SOFTWARE", true))
                using (RegistryKey regkey = software.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    regkey.SetValue("Account", encrypt(byteAccount, encryptKey[0]), RegistryValueKind.Binary);
                    regkey.SetValue("Password", encrypt(bytePassword, encryptKey[0]), RegistryValueKind.Binary);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// ¿x¶s§‚°X≠˚≠È®ÏWindowsªPªı∑√®Ï™∫¶r¶Í
        /// </summary>
        /// <param name="_path">¡fß∫ª˘¶Ú</param>
        /// <param name="_type">•ŸâLØSªPTW</param>
        public static string GetServiceProviderFromReg(string _path, string _type)
        {
            string path = _path;

            // Unlike CheckVersion there is no catch here, so registry errors reach the caller.
            RegistryKey localmachine = Registry.CurrentUser;
            using (RegistryKey software = localmachine.OpenSubKey("SOFTWARE", true))
            using (RegistryKey regkey = software.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                // Only the types "TW" and "PATS" are read; any other type returns an empty string
                // and writes nothing.
                string strValue = "";
                if (_type == "TW" && regkey.GetValue("TW") is object)
                {
                    strValue = regkey.GetValue("TW").ToString();
                }
                else if (_type == "PATS" && regkey.GetValue("PATS") is object)
                {
                    strValue = regkey.GetValue("PATS").ToString();
                }

                // A missing or empty value is written back as an empty string value, so the next
                // call finds the entry present but still returns "".
                if (strValue == "")
                {
                    if (_type == "TW")
                        regkey.SetValue("TW", strValue, RegistryValueKind.String);
                    if (_type == "PATS")
                        regkey.SetValue("PATS", strValue, RegistryValueKind.String);
                }
                return strValue;
            }
        }

        /// <summary>
        /// ¶q¡fß∫ª˘¶Úßı®˙¶‹¶s∂i¶”®t≤Œ™∫ ˝ÆÊ∏ÍÆ∆
        /// </summary>
        /// <param name="path">¡fß∫ª˘¶Ú</param>
        /// <param name="key">¡fß∫øÀæ…•ÿ≠P”}</param>
        /// <param name="account">±b∏π</param>
        /// <param name="password">√—≠∏</param>
        /// <param name="date">ˆ◊∫ﬁÆˆ°V</param>
        public static void GetAccountInfoFromReg(string path, string key, out string account, out string password, out string date)
        {
            // The key must be split the same way as when saving, because only its first part
            // decrypts all three values.
            string[] encryptKey = key.Split(',');

            RegistryKey localmachine = Registry.CurrentUser;
            using (RegistryKey software = localmachine.OpenSubKey("SOFTWARE", true))
            using (RegistryKey regkey = software.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                // The default is an empty string, so a missing value, or one not stored as binary,
                // fails the byte[] cast and produces "No Data" instead of an exception.
                byte[] bytes = regkey.GetValue("Account", "", RegistryValueOptions.None) as byte[];
                if (bytes is null)
                    account = "No Data";
                else
                {
                    // decrypt throws if these bytes were written under a different first key part,
                    // and nothing in this method catches it.
                    byte[] byteAccount = decrypt(bytes, encryptKey[0]);
                    account = System.Text.Encoding.Default.GetString(byteAccount, 0, byteAccount.Length);
                }

                byte[] byte_arrPassword = regkey.GetValue("Password", "", RegistryValueOptions.None) as byte[];
                if (byte_arrPassword is null)
                    password = "No Data";
                else
                {
                    byte[] bytePassword = decrypt(byte_arrPassword, encryptKey[0]);
                    password = System.Text.Encoding.Default.GetString(bytePassword, 0, bytePassword.Length);
                }

                // Reads the date that the saving methods write under LastLogonDate, decrypted with
                // the same first key part as the account.
                byte[] byte_arrDate = regkey.GetValue("LastLogonDate", "", RegistryValueOptions.None) as byte[];
                if (byte_arrDate is null)
                    date = "No Data";
                else
                {
                    byte[] byteDate = decrypt(byte_arrDate, encryptKey[0]);
                    date = System.Text.Encoding.Default.GetString(byteDate, 0, byteDate.Length);
                }
            }
        }

        /// <summary>
        /// ¶q¡fß∫ª˘¶Úßı®˙¶‹¶s∂i¶”®t≤Œ™∫ ˝ÆÊ∏ÍÆ∆
        /// </summary>
        /// <param name="path">¡fß∫ª˘¶Ú</param>
        /// <param name="key">¡fß∫øÀæ…•ÿ≠P”}</param>
        /// <param name="account">±b∏π</param>
        /// <param name="password">√—≠∏</param>
        public static void GetAccountInfoFromReg(string path, string key, out string account, out string password)
        {
            // Same as the five-argument overload without the date; each out value is either
            // decrypted text or "No Data".
            string[] encryptKey = key.Split(',');

            RegistryKey localmachine = Registry.CurrentUser;
            using (RegistryKey software = localmachine.OpenSubKey("SOFTWARE", true))
            using (RegistryKey regkey = software.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                byte[] bytes = regkey.GetValue("Account", "", RegistryValueOptions.None) as byte[];
                if (bytes is null)
                    account = "No Data";
                else
                {
                    byte[] byteAccount = decrypt(bytes, encryptKey[0]);
                    account = System.Text.Encoding.Default.GetString(byteAccount, 0, byteAccount.Length);
                }

                byte[] byte_arrPassword = regkey.GetValue("Password", "", RegistryValueOptions.None) as byte[];
                if (byte_arrPassword is null)
                    password = "No Data";
                else
                {
                    byte[] bytePassword = decrypt(byte_arrPassword, encryptKey[0]);
                    password = System.Text.Encoding.Default.GetString(bytePassword, 0, bytePassword.Length);
                }
            }
        }

        /// <summary>
        /// ¡fß∫ª˘¶Úßı®˙¶‹¶s∂i¶”®t≤Œ™∫ ˝ÆÊ∏ÍÆ∆-CAPITALfutures
        /// </summary>
        /// <param name="path">¡fß∫ª˘¶Ú</param>
        /// <param name="key">¡fß∫øÀæ…•ÿ≠P”}</param>
        /// <param name="account">±b∏π</param>
        /// <param name="password">√—≠∏</param>
        /// <param name="date">ˆ◊∫ﬁÆˆ°V</param>
        public static void GetAccountInfoFromRegCAPITALfutures(string path, string key, out string account, out string password, out string date)
        {
            // Unlike the other readers, this one does not split the key; it uses fixed character
            // ranges, so the key must have at least 21 characters or Substring throws
            // ArgumentOutOfRangeException.
            RegistryKey localmachine = Registry.CurrentUser;
            using (RegistryKey software = localmachine.OpenSubKey("SOFTWARE", true))
            using (RegistryKey regkey = software.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                byte[] bytes = regkey.GetValue("Account", "", RegistryValueOptions.None) as byte[];
                if (bytes is null)
                    account = "No Data";
                else
                {
                    // Characters 0 to 10 of the key, 11 in all, decrypt both account and password
                    // in this reader and the two that follow it.
                    byte[] byteAccount = decrypt(bytes, key.Substring(0, 11));
                    account = System.Text.Encoding.Default.GetString(byteAccount, 0, byteAccount.Length);
                }

                byte[] byte_arrPassword = regkey.GetValue("Password", "", RegistryValueOptions.None) as byte[];
                if (byte_arrPassword is null)
                    password = "No Data";
                else
                {
                    byte[] bytePassword = decrypt(byte_arrPassword, key.Substring(0, 11));
                    password = System.Text.Encoding.Default.GetString(bytePassword, 0, bytePassword.Length);
                }

                // Reads the extra date copy stored under this name instead of LastLogonDate.
                byte[] byte_arrDate = regkey.GetValue("CAPITALfutures", "", RegistryValueOptions.None) as byte[];
                if (byte_arrDate is null)
                    date = "No Data";
                else
                {
                    // Characters 11 to 20 decrypt this date. For a 41-character key, the ranges
                    // 0–10, 11–20, 21–30 and 31–40 supply this reader and the two after it.
                    byte[] byteDate = decrypt(byte_arrDate, key.Substring(11, 10));
                    date = System.Text.Encoding.Default.GetString(byteDate, 0, byteDate.Length);
                }
            }
        }

        /// <summary>
        /// ∫Co¶‹…∆®˙¶‹¶s∂i¶”®t≤Œ™∫ ˝ÆÊ∏ÍÆ∆-YUANTAfutures
        /// </summary>
        /// <param name="path">¡fß∫ª˘¶Ú</param>
        /// <param name="key">¡fß∫øÀæ…•ÿ≠P”}</param>
        /// <param name="account">±b∏π</param>
        /// <param name="password">√—≠∏</param>
        /// <param name="date">ˆ◊∫ﬁÆˆ°V</param>
        public static void GetAccountInfoFromRegYUANTAfutures(string path, string key, out string account, out string password, out string date)
        {
            // Requires a key of at least 31 characters, because the date below uses characters 21
            // to 30.
            RegistryKey localmachine = Registry.CurrentUser;
            using (RegistryKey software = localmachine.OpenSubKey("SOFTWARE", true))
            using (RegistryKey regkey = software.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                byte[] bytes = regkey.GetValue("Account", "", RegistryValueOptions.None) as byte[];
                if (bytes is null)
                    account = "No Data";
                else
                {
                    byte[] byteAccount = decrypt(bytes, key.Substring(0, 11));
                    account = System.Text.Encoding.Default.GetString(byteAccount, 0, byteAccount.Length);
                }

                byte[] byte_arrPassword = regkey.GetValue("Password", "", RegistryValueOptions.None) as byte[];
                if (byte_arrPassword is null)
                    password = "No Data";
                else
                {
                    byte[] bytePassword = decrypt(byte_arrPassword, key.Substring(0, 11));
                    password = System.Text.Encoding.Default.GetString(bytePassword, 0, bytePassword.Length);
                }

                byte[] byte_arrDate = regkey.GetValue("YUANTAfutures", "", RegistryValueOptions.None) as byte[];
                if (byte_arrDate is null)
                    date = "No Data";
                else
                {
                    // Characters 21 to 30 of the key decrypt this extra date copy.
                    byte[] byteDate = decrypt(byte_arrDate, key.Substring(21, 10));
                    date = System.Text.Encoding.Default.GetString(byteDate, 0, byteDate.Length);
                }
            }
        }

        /// <summary>
        /// ∞aÆÊê«®˙¶‹¶s∂i¶”®t≤Œ™∫ ˝ÆÊ∏ÍÆ∆-KGIfutures
        /// </summary>
        /// <param name="path">¡fß∫ª˘¶Ú</param>
        /// <param name="key">¡fß∫øÀæ…•ÿ≠P”}</param>
        /// <param name="account">±b∏π</param>
        /// <param name="password">√—≠∏</param>
        /// <param name="date">ˆ◊∫ﬁÆˆ°V</param>
        public static void GetAccountInfoFromRegKGIfutures(string path, string key, out string account, out string password, out string date)
        {
            // Requires a key of at least 41 characters, because the date below uses characters 31
            // to 40.
            RegistryKey localmachine = Registry.CurrentUser;
            using (RegistryKey software = localmachine.OpenSubKey("SOFTWARE", true))
            using (RegistryKey regkey = software.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                byte[] bytes = regkey.GetValue("Account", "", RegistryValueOptions.None) as byte[];
                if (bytes is null)
                    account = "No Data";
                else
                {
                    byte[] byteAccount = decrypt(bytes, key.Substring(0, 11));
                    account = System.Text.Encoding.Default.GetString(byteAccount, 0, byteAccount.Length);
                }

                byte[] byte_arrPassword = regkey.GetValue("Password", "", RegistryValueOptions.None) as byte[];
                if (byte_arrPassword is null)
                    password = "No Data";
                else
                {
                    byte[] bytePassword = decrypt(byte_arrPassword, key.Substring(0, 11));
                    password = System.Text.Encoding.Default.GetString(bytePassword, 0, bytePassword.Length);
                }

                byte[] byte_arrDate = regkey.GetValue("KGIfutures", "", RegistryValueOptions.None) as byte[];
                if (byte_arrDate is null)
                    date = "No Data";
                else
                {
                    // Characters 31 to 40 of the key decrypt this extra date copy.
                    byte[] byteDate = decrypt(byte_arrDate, key.Substring(31, 10));
                    date = System.Text.Encoding.Default.GetString(byteDate, 0, byteDate.Length);
                }
            }
        }
    }

    /// <summary>
    /// Each public method checks that its listener was set by the constructor used and, if so,
    /// posts a delegate to m_channel that calls it later; arguments are captured by the closure, so
    /// arrays are shared, not copied.
    /// </summary>
    class SupplierSink
    {
        /// <summary>
        /// Set only by the first constructor; used by SendStatus, Update and the three-argument
        /// StatusLine.
        /// </summary>
        readonly ItsSupplierListener m_sink;
        /// <summary>
        /// Set only by the first constructor; receives Complete, Update_OnEvent and DataChanged as
        /// events.
        /// </summary>
        readonly ItsSupplierListener2 m_sink2;
        /// <summary>
        /// Set only by the status-line constructor; used only by the two-argument StatusLine.
        /// </summary>
        ItsStatusLineListener m_status_sink;
        /// <summary>
        /// Set only by the DOM constructor; used only by UpdateDOM.
        /// </summary>
        readonly ItsDOMListener m_dom_sink;
        /// <summary>
        /// Set by every constructor, and every notification goes through its Post, so the channel
        /// decides when listener calls run.
        /// </summary>
        readonly ICallBackChannell m_channel;

        /// <summary>
        /// Either listener may be null, and methods that need a null listener do nothing.
        /// </summary>
        public SupplierSink(ItsSupplierListener _sink, ItsSupplierListener2 _sink2, ICallBackChannell _channel)
        {
            m_sink = _sink;
            m_sink2 = _sink2;
            m_channel = _channel;
        }

        public SupplierSink(ItsStatusLineListener _sink, ICallBackChannell _channel)
        {
            m_status_sink = _sink;
            m_channel = _channel;
        }

        public SupplierSink(ItsDOMListener _dom_sink, ICallBackChannell _channel)
        {
            m_dom_sink = _dom_sink;
            m_channel = _channel;
        }

        /// <summary>
        /// The date is converted inside the posted delegate, so the conversion runs when the
        /// channel executes it; both enums are passed on as plain ints.
        /// </summary>
        public void SendStatus(int _id, IxteTo.DataFeeds.RequestMode _mode, IxteTo.DataFeeds.ConnectionStatus _status, DateTime _dt)
        {
            if (!(m_sink is null))
                m_channel.Post(delegate()
                {
                    int cjul, djul;
                    // Utils.DateTime2JulianDate produces two ints from _dt, which Status receives
                    // in that order between the mode and the status.
                    Utils.DateTime2JulianDate(_dt, out cjul, out djul);
                    m_sink.Status(_id, (int)_mode, cjul, djul, (int)_status);
                });
        }

        /// <summary>
        /// Signals SE_COMPLETE with no data to the second listener; it does nothing when only the
        /// first listener was supplied.
        /// </summary>
        public void Complete(int _id)
        {
            if (!(m_sink2 is null))
                m_channel.Post(delegate()
                {
                    m_sink2.OnEvent(_id, tagSupplierEvent.SE_COMPLETE, null);
                });
        }

        /// <summary>
        /// Plain Update reaches only the first listener, while Update_OnEvent sends the same kind
        /// of notice to the second listener as SE_PULSE, so a caller holding both listeners needs
        /// both methods.
        /// </summary>
        public void Update(int _id)
        {
            if (!(m_sink is null))
                m_channel.Post(delegate()
                {
                    m_sink.Update(_id);
                });
        }

        public void Update_OnEvent(int _id)
        {
            if (!(m_sink2 is null))
                m_channel.Post(delegate()
                {
                    m_sink2.OnEvent(_id, tagSupplierEvent.SE_PULSE, null);
                });
        }

        /// <summary>
        /// _data is captured by reference, so changes the caller makes before the channel runs the
        /// delegate are visible to the listener.
        /// </summary>
        public void DataChanged(int _id, byte[] _data)
        {
            if (!(m_sink2 is null))
                m_channel.Post(delegate()
                {
                    m_sink2.OnEvent(_id, tagSupplierEvent.SE_DATACHG, _data);
                });
        }

        /// <summary>
        /// The three-argument overload goes to the first listener; the two-argument overload below
        /// goes to the status-line listener.
        /// </summary>
        public void StatusLine(int _id, object _data, int _mask)
        {
            if (!(m_sink is null))
                m_channel.Post(delegate()
                {
                    m_sink.StatusLine(_id, _data, _mask);
                });
        }

        public void StatusLine(int _id, object _data)
        {
            if (!(m_status_sink is null))
                m_channel.Post(delegate()
                {
                    m_status_sink.StatusLine(_id, _data);
                });
        }

        /// <summary>
        /// The row array is handed to the DOM listener as is; it is not copied when the delegate is
        /// posted.
        /// </summary>
        public void UpdateDOM(int _id, SDOMRow[] _data)
        {
            if (!(m_dom_sink is null))
                m_channel.Post(delegate()
                {
                    m_dom_sink.UpdateDOM(_id, _data);
                });
        }
    }
}
