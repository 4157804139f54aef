using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IxteTo
{
    public static class Utils
    {
        public const string PropName_LogBrokerPrices = "LogBrokerPrices";
        public const string PropName_LogAnswers = "LogAnswers";
        public const string PropName_TCPAddress = "TCPAddress";
        public const string PropName_TCPPort = "TCPPort";
        public const string PropName_HttpAddress = "HttpAddress";
        public const string PropName_HttpPort = "HttpPort";

        // settings: a key=value file under the user's application data, shared by the parts
        public static string SettingsFile
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IxteTo"), "settings.txt");
            }
        }

        // values in the order of the keys; true when every key is stored
        public static bool ReadSettings(IEnumerable<string> keys, out string[] values)
        {
            Dictionary<string, string> stored = load_settings();
            values = keys.Select(k => stored.ContainsKey(k) ? stored[k] : null).ToArray();
            return values.All(v => v != null);
        }

        public static bool ReadSettings(string[] keys, ref string[] values)
        {
            return ReadSettings((IEnumerable<string>)keys, out values);
        }

        public static void SaveSettings(string[] keys, string[] values)
        {
            lock (typeof(Utils))
            {
                Dictionary<string, string> stored = load_settings();
                for (int i = 0; i < keys.Length; i++)
                    stored[keys[i]] = values[i];
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                File.WriteAllLines(SettingsFile, stored.Select(p => p.Key + "=" + p.Value).ToArray());
            }
        }

        private static Dictionary<string, string> load_settings()
        {
            Dictionary<string, string> stored = new Dictionary<string, string>();
            lock (typeof(Utils))
            {
                if (File.Exists(SettingsFile))
                {
                    foreach (string line in File.ReadAllLines(SettingsFile))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0)
                            stored[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                }
            }
            return stored;
        }

        // conversion
        public static void DateTime2JulianDate(DateTime adSource, out int jd, out int jt)
        {
            jd = (int)adSource.ToOADate();
            jt = (int)adSource.TimeOfDay.TotalSeconds;
        }

        public static DateTime JulianDate2DateTime(int _Date, int _Time)
        {
            return DateTime.FromOADate(_Date + (double)_Time / (24 * 3600));
        }

        // hist/rt
        public static bool IsHistoryRequest(DateTime _from, DateTime _to)
        {
            return _to <= DateTime.UtcNow;
        }

        public static bool IsRTMode(int _Mode)
        {
            return (1 == _Mode);
        }

        public static void ReleaseComRef<T>(ref T _ptr)
        {
            if (!ReferenceEquals(null, _ptr) && Marshal.IsComObject(_ptr))
            {
                Marshal.ReleaseComObject(_ptr);
            }
            _ptr = default(T);
        }
    }
}
