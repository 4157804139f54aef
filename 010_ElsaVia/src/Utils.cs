using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using IxteTo.DataFeeds;
using Microsoft.Win32;

namespace ElsaVia
{
    /// <summary>
    /// The feed's helpers: ids, julian dates, symbol-type tests, registry values, text codes.
    /// </summary>
    public static class Utils
    {
        public delegate void DCall();

        /// <summary>Request and transaction ids, unique in the process.</summary>
        public static class IDGenerator
        {
            private static int _last = 0;

            public static uint ID
            {
                get { return (uint)Interlocked.Increment(ref _last); }
            }
        }

        /// <summary>History answers already received, by request string or archive file name.</summary>
        public static readonly Dictionary<string, string> Cache = new Dictionary<string, string>();

        /// <summary>The SSO server the account check asks first; cleared when it fails.</summary>
        public static bool httpFlag = true;
        public static string Mainhttp = "http://127.0.0.1/sso";
        public static string SecondHttp = "http://127.0.0.1/sso2";

        #region dates
        public static void DateTime2JulianDate(DateTime dt, out int date, out int time)
        {
            IxteTo.Utils.DateTime2JulianDate(dt, out date, out time);
        }

        public static DateTime JulianDate2DateTime(int date, int time)
        {
            return IxteTo.Utils.JulianDate2DateTime(date, time);
        }

        public static DateTime RoundUp2Seconds(DateTime dt)
        {
            long rest = dt.Ticks % TimeSpan.TicksPerSecond;
            return rest == 0 ? dt : dt.AddTicks(TimeSpan.TicksPerSecond - rest);
        }

        /// <summary>
        /// The time of the minute bar a tick at <paramref name="dt"/> belongs to, bars stamped with their end: with
        /// Taiwan minutes (1) a tick on the minute closes that minute's bar (09:00:01-09:01:00 is 09:01), else it
        /// opens the next (09:00:00-09:00:59 is 09:01); kept within the session's first and last bar.
        /// </summary>
        public static int DateTime2SBarJulian(DateTime dt, DateTime sessionOpen, DateTime sessionClose, int twMinute)
        {
            DateTime minute = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, dt.Kind);
            DateTime bar = (twMinute == 1 && minute == dt) ? minute : minute.AddMinutes(1);
            if (bar <= sessionOpen)
                bar = sessionOpen.AddMinutes(1);
            if (sessionClose > sessionOpen && bar > sessionClose)
                bar = sessionClose;
            int date, time;
            DateTime2JulianDate(bar, out date, out time);
            return time;
        }

        public static bool NotUsed(SBar bar)
        {
            return bar.Date == 0 && bar.Time == 0;
        }
        #endregion

        #region symbols
        /// <summary>Trade broadcasts: x000/x010 (trades, index values) and x040 (order counts).</summary>
        public static bool IsTickField(short stype)
        {
            switch (stype % 1000)
            {
                case 0:
                case 10:
                case 40:
                    return stype >= 1000;
                default:
                    return false;
            }
        }

        /// <summary>Bid/ask broadcasts: x050 (stocks) and x090 (futures, options).</summary>
        public static bool IsBidAskField(short stype)
        {
            return stype >= 1000 && (stype % 1000 == 50 || stype % 1000 == 90);
        }

        /// <summary>Connection 1 serves the Taiwan exchanges, connection 2 the others.</summary>
        public static int GetConnectionID(string exchangeName)
        {
            return (exchangeName == "TAISE" || exchangeName == "TAIFEX") ? 1 : 2;
        }

        /// <summary>Futures month codes F G H J K M N Q U V X Z.</summary>
        public static bool CheckMonthCode(string code)
        {
            return code.Length == 1 && "FGHJKMNQUVXZ".IndexOf(code, StringComparison.Ordinal) >= 0;
        }

        /// <summary>The index names of the server's index list: 001 of the exchange is TWSE, 101 of OTC is OTC.</summary>
        public static string RevertCube2IndexName(string group, string name)
        {
            if (group == "TSE" && name == "001")
                return "TWSE";
            if (group == "OTC" && name == "101")
                return "OTC";
            return name;
        }

        /// <summary>An index of the Taiwan stock exchange.</summary>
        public static bool IsTaiwanIndexRelated(string exchangeName, char category, string extName)
        {
            return exchangeName == "TAISE" && category == 'I';
        }

        /// <summary>The figures that come with a Taiwan index (orders, volumes, breadth: a suffix after the dash).</summary>
        public static bool IsTaiwanIndexRelatedSpecialData(string exchangeName, char category, string extName)
        {
            return IsTaiwanIndexRelated(exchangeName, category, extName) && extName != " ";
        }
        #endregion

        #region text
        public static byte[] Big5String2Bytes(string text)
        {
            return Encoding.GetEncoding(950).GetBytes(text);
        }

        /// <summary>The server's answer text (code page 950).</summary>
        public static string ASCIIBytes2String(byte[] data)
        {
            return Encoding.GetEncoding(950).GetString(data);
        }

        public static void Serialize<T>(T value, Stream stream)
        {
            new BinaryFormatter().Serialize(stream, value);
        }

        public static T DeSerialize<T>(Stream stream)
        {
            return (T)new BinaryFormatter().Deserialize(stream);
        }
        #endregion

        #region registry (HKCU\SOFTWARE\path)
        public static bool LoadFromRegString(string path, string name, out string value)
        {
            value = null;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + path))
            {
                if (key == null || key.GetValue(name) == null)
                    return false;
                value = key.GetValue(name).ToString();
                return true;
            }
        }

        public static bool LoadFromRegBool(string path, string name, out bool value)
        {
            string text;
            value = false;
            if (!LoadFromRegString(path, name, out text))
                return false;
            value = text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            return true;
        }

        public static void SaveToRegString(string path, string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\" + path))
                key.SetValue(name, value);
        }
        #endregion

        #region COM
        public static void ReleaseComRef(object obj)
        {
            if (obj != null && Marshal.IsComObject(obj))
                Marshal.ReleaseComObject(obj);
        }

        public static void ReleaseComRef<T>(ref T obj)
        {
            IxteTo.Utils.ReleaseComRef(ref obj);
        }
        #endregion

        /// <summary>
        /// The history archive: the file of that name on the archive drive. No drive is set up here (the caller passes
        /// none), so there is no archive and the history comes from the server.
        /// </summary>
        public static bool GetFtpFile(string drive, string user, string password, string fileName, out string results)
        {
            results = null;
            if (string.IsNullOrEmpty(drive))
                return false;
            string path = Path.Combine(drive, fileName + ".txt");
            if (!File.Exists(path))
                return false;
            results = File.ReadAllText(path, Encoding.GetEncoding(950));
            return true;
        }

        #region alerts
        /// <summary>The alert mail, from and to the account, through the SMTP server and port set.</summary>
        public static void SendEmail(string id, string password, string server, short port, bool ssl, int connection, string subject, string body)
        {
            try
            {
                using (SmtpClient client = new SmtpClient(server, port))
                using (MailMessage mail = new MailMessage(id, id, subject + "Connection " + connection, body))
                {
                    client.EnableSsl = ssl;
                    client.Credentials = new NetworkCredential(id, password);
                    mail.SubjectEncoding = mail.BodyEncoding = Encoding.UTF8;
                    client.Send(mail);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("e-mail alert: " + e.Message);
            }
        }

        public static void SendEmail(ConnectionParams settings, int connection, string symbol, DateTime lastQuote)
        {
            SendEmail(settings.mailid, settings.mailpw, settings.mailip, settings.mailport, settings.IsSSL, connection, "MC行情異常：", StallText(settings, connection, symbol, lastQuote));
        }

        /// <summary>The alert text message, handed to the SMS gateway.</summary>
        public static void SendSMS(string id, string password, string numbers, string message)
        {
            try
            {
                SmsGateway.Gateway.Send(id, password, numbers, message);
            }
            catch (Exception e)
            {
                Trace.WriteLine("SMS alert: " + e.Message);
            }
        }

        public static void SendSMS(ConnectionParams settings, int connection, string symbol, DateTime lastQuote)
        {
            SendSMS(settings.smsid, settings.smspw, settings.smsnumber, StallText(settings, connection, symbol, lastQuote));
        }

        static string StallText(ConnectionParams settings, int connection, string symbol, DateTime lastQuote)
        {
            return string.Format("Connection {0}, 最後收到 {1} 行情時間為{2:yyyy/MM/dd HH:mm:ss}，行情已暫停超出使用者設定界限({3}秒)", connection, symbol, lastQuote, settings.notifytime);
        }

        /// <summary>The alert sound (no sound device: nothing is played).</summary>
        public static void PlayWAV(string path, bool loop)
        {
            try
            {
                SoundPlayer player = new SoundPlayer(path);
                if (loop)
                    player.PlayLooping();
                else
                    player.Play();
            }
            catch (Exception e)
            {
                Trace.WriteLine("sound alert: " + e.Message);
            }
        }
        #endregion
    }
}
