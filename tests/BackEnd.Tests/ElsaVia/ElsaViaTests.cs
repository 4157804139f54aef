using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BackEnd.Tests.CubeClient;
using ElsaVia;
using ElsaVia.SymbolInfos;
using Host;
using IxteTo.DataFeeds;
using MpsServer;
using Xunit;

namespace BackEnd.Tests.ElsaVia
{
    /// <summary>ElsaVia in the host stand-in (Host.exe elsavia) on its own UI thread, against the stub MPS server.</summary>
    public class ElsaViaTests : IDisposable
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly Server _server = MpsClientTests.StartServer();
        readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        readonly ConcurrentQueue<string> _all = new ConcurrentQueue<string>();
        readonly Action<string> _savedOutput = PluginHost.Output;
        readonly ElsaViaHost _host = new ElsaViaHost();
        Form _ui;

        public ElsaViaTests()
        {
            foreach (char c in "SIFOR")
                File.Delete(ConnectionParams._get_dir_name() + "\\Symbol" + c + ".txt");
            PluginHost.Output = s => { _lines.Add(s); _all.Enqueue(s); };
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                _ui = new Form { ShowInTaskbar = false };
                _ui.Load += (s, e) => { _host.Start(); ready.Set(); };
                Application.Run(_ui);
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(ready.WaitOne(10000));
            Run("settings " + _server.Port + " demo pw");
            Run("connect");
            var logons = new[] { Expect("log: Connection ", 10000, " Logon success."), Expect("log: Connection ", 10000, " Logon success.") };
            Assert.Equal(new[] { "1", "2" }, logons.Select(l => l.Substring(16, 1)).OrderBy(x => x));
        }

        public void Dispose()
        {
            _ui.Invoke((MethodInvoker)delegate { _host.Stop(); _ui.Close(); });
            _server.Stop();
            PluginHost.Output = _savedOutput;
        }

        void Run(string line)
        {
            var words = line.Split(' ');
            _ui.Invoke((MethodInvoker)delegate { Assert.True(_host.Command(words[0], words.Skip(1).ToArray())); });
        }

        /// <summary>The next line starting so (the lines before it are passed over).</summary>
        string Expect(string start, int ms = 10000, string end = "")
        {
            var until = DateTime.UtcNow.AddMilliseconds(ms);
            string line;
            while (_lines.TryTake(out line, Math.Max(0, (int)(until - DateTime.UtcNow).TotalMilliseconds)))
                if (line.StartsWith(start, StringComparison.Ordinal) && line.EndsWith(end, StringComparison.Ordinal))
                    return line;
            throw new Xunit.Sdk.XunitException("no line starting \"" + start + "\"");
        }

        static string Exch(DateTime t)
        {
            return t.ToString("yyyy-MM-dd_HH:mm", Inv);
        }

        [Fact]
        public void LogonStatusSymbolListsReconnectAndWrongPassword()
        {
            foreach (char c in "SIFOR")
            {
                string list = ConnectionParams._get_dir_name() + "\\Symbol" + c + ".txt";
                for (int i = 0; i < 50 && !File.Exists(list); i++)
                    Thread.Sleep(100);
                Assert.True(File.Exists(list), "symbol list " + c);
            }
            Assert.Contains(_all, l => l.StartsWith("ConnectionStatus ") && l.EndsWith(" eCS_ONLINE"));
            Run("disconnect 1");
            Expect("log: Connection 1, Offline.");
            Run("settings " + _server.Port + " demo wrong");
            Run("reconnect 1");
            Assert.Contains("[S02]", Expect("log: Connection 1, Logon failed."));
            Run("settings " + _server.Port + " demo pw");
            Run("reconnect 1");
            Expect("log: Connection 1, Logon success.");
            // a drop starts the 10 s reconnect timers; the user's disconnect stops them
            _server.Stop();
            Expect("log: Connection 1, Offline.");
            Run("disconnect 1");
            Run("disconnect 2");
            Assert.Throws<Xunit.Sdk.XunitException>(() => Expect("log: Connection ", 12000, "ReConnecting ...127.0.0.1"));
        }

        [Fact]
        public void HistoryTicksMinutesAndDaysWithTheSessions()
        {
            DateTime now = DateTime.UtcNow.AddHours(8), day = now.Date.AddDays(-1);
            while (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday)
                day = day.AddDays(-1);
            DateTime from = day.AddHours(20); // inside CME's session (a later end is cut to its close)
            Run("history 1 GC1 future tick " + Exch(from) + " " + Exch(from.AddMinutes(3)) + " CME");
            var ticks = Expect("SE_DATACHG 1 ").Split(' ');
            Assert.InRange(int.Parse(ticks[2]), 80, 92);
            Assert.Equal(from.ToString("HH:mm:00", Inv), ticks[4]);
            Expect("SE_COMPLETE 1");

            string txf = "TXF" + (char)('A' + now.Month - 1) + now.Year % 10;
            Run("history 2 " + txf + " future minute " + Exch(day) + " " + Exch(day.AddDays(1)));
            var minutes = Expect("SE_DATACHG 2 ").Split('|');
            Assert.EndsWith(day.ToString("yyyy-MM-dd", Inv) + " 08:46:00", minutes[0].Substring(0, minutes[0].IndexOf(" O=")));
            Assert.StartsWith(" " + day.ToString("yyyy-MM-dd", Inv) + " 13:45:00", minutes[minutes.Length - 1]);

            Run("history 3 2330 stock day " + Exch(now.AddDays(-14)) + " " + Exch(now));
            var days = Expect("SE_DATACHG 3 ").Split(' ');
            Assert.InRange(int.Parse(days[2]), 9, 11);
        }

        [Fact]
        public void DayHistoryOfConnection2WithTheDefaultSessions()
        {
            // CME trades 07:00 to 06:00 the next day, Monday to Friday: a bar for each close, Tuesday to Saturday
            DateTime day = DateTime.UtcNow.AddHours(8).Date;
            Run("history 4 ES1 future day " + Exch(day.AddDays(-10)) + " " + Exch(day.AddDays(-1).AddHours(12)) + " CME");
            Assert.InRange(int.Parse(Expect("SE_DATACHG 4 ", 30000).Split(' ')[2]), 6, 8);
            // a month-code contract takes the month of its root's entry (as the server's list gives it) and drops its tick step
            var roots = new Dictionary<string, string> { { "COMEX.GC.1", "COMEX.F.GC.2701|1" } };
            var name = typeof(ElsaViaImpl).Assembly.GetType("ElsaVia.fenviviaBase.Instrument").GetMethod("GetCubeSymbolName", new[] { typeof(string), roots.GetType() });
            Assert.Equal("COMEX.F.GC.2612", name.Invoke(null, new object[] { "COMEX.GC.Z26", roots }));
        }

        [Fact]
        public void RealTimeTradeBidAndMinutesUntilUnadvised()
        {
            DateTime now = DateTime.UtcNow.AddHours(8);
            Run("session " + now.AddMinutes(-3).ToString("HH:mm", Inv) + "-" + now.AddHours(1).ToString("HH:mm", Inv));
            Run("rt 1 GC1 future tick trade CME");
            var t1 = Expect("SE_DATACHG 1 1 ");
            Run("rt 2 GC1 future tick bid CME");
            Expect("SE_DATACHG 2 1 ");
            // the bid and the ask keep a subscriber each: keys that are equal hash the same
            Run("rt 4 GC1 future tick ask CME");
            Expect("SE_DATACHG 4 1 ");
            object pool = typeof(ElsaViaImpl).GetField("m_pool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_host.Feed);
            var keys = ((IDictionary)pool.GetType().GetField("m_rt_subscribers2", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pool)).Keys.Cast<object>().ToArray();
            Assert.Equal(3, keys.Length);
            Assert.DoesNotContain(keys, a => keys.Any(b => a.Equals(b) && a.GetHashCode() != b.GetHashCode()));
            Run("rt 3 GC1 future minute trade CME");
            Expect("SE_DATACHG 3 ");
            var t2 = Expect("SE_DATACHG 1 1 ");
            Assert.True(string.CompareOrdinal(t2.Split(' ')[4], t1.Split(' ')[4]) > 0, "a later trade");
            Run("stop 1");
            Thread.Sleep(300);
            Assert.Throws<Xunit.Sdk.XunitException>(() => Expect("SE_DATACHG 1 ", 3000));
        }

        [Fact]
        public void StatusLineDepthAndLookup()
        {
            Run("statusline 8 GC1 future CME");
            var line = Expect("StatusLine 8 ").Split(' ');
            Assert.Equal(2 + 18 + 1, line.Length);
            Run("dom 9 GC1 future CME");
            var rows = Expect("UpdateDOM 9 ").Split('|');
            Assert.Equal(5, rows.Length);
            Run("lookup 10 TXF future");
            Assert.Contains(" TXF", Expect("Symbols 10 "));
            Run("lookup 11 999 stock");
            Expect("SymbolsStatus 11 -1 No Symbols");
        }

        [Fact]
        public void RealTimeCompletesAtTheSessionsEnd()
        {
            // between sessions the transaction ends 5 minutes before the next session opens
            DateTime open = DateTime.UtcNow.AddHours(8).AddMinutes(10);
            Run("session " + open.ToString("HH:mm", Inv) + "-" + open.AddHours(1).ToString("HH:mm", Inv));
            Run("rt 1 GC1 future tick trade CME");
            Assert.Contains(" at " + open.AddMinutes(-5).ToString("yyyy/M/d HH:mm:00", Inv) + ",", Expect("log: Connection 2, Estimate Close Session..."));
        }

        [Fact]
        public void RealTimeEndingInTheSessionCompletesAfterItCloses()
        {
            // the next session opens 5 minutes after the close, so the transaction ends at the close; the sessions and the end
            // stay inside one day (from about 23:48 the test waits for midnight)
            DateTime now = DateTime.UtcNow.AddHours(8);
            if (now.AddSeconds(122 + 600).Date != now.Date)
            {
                Thread.Sleep(now.Date.AddDays(1).AddSeconds(1) - now);
                now = DateTime.UtcNow.AddHours(8);
            }
            DateTime open = now.AddMinutes(-5).Date == now.Date ? now.AddMinutes(-5) : now.Date,
                close = now.AddSeconds(122).AddTicks(-(now.AddSeconds(122).Ticks % TimeSpan.TicksPerMinute));
            Run("session " + open.ToString("HH:mm", Inv) + "-" + close.ToString("HH:mm", Inv) + "," +
                close.AddMinutes(5).ToString("HH:mm", Inv) + "-" + close.AddMinutes(10).ToString("HH:mm", Inv));
            Run("rt 1 GC1 future tick trade CME " + Exch(close));
            Expect("SE_COMPLETE 1", 130000);
        }

        [Fact]
        public void OptionListWithAFourCharacterSymbolAndANextYearCall()
        {
            // the lists are in once both connections are online; then an option list with a four-character symbol and a call
            // of January next year (the year after in a year ending in 9, as a year digit 0 has no month code)
            for (int i = 0; i < 100 && _all.Count(l => l.StartsWith("ConnectionStatus ") && l.EndsWith(" eCS_ONLINE")) < 2; i++)
                Thread.Sleep(100);
            int year = DateTime.Now.Year + (DateTime.Now.Year % 10 == 9 ? 2 : 1);
            string call = "TXO18000A" + year % 10;
            string list = ConnectionParams._get_dir_name() + "\\SymbolO.txt";
            File.WriteAllText(list, "O|臺指選擇權.TXO|1\tTXO1|臺指\t" + call + "|臺指買權18000\r\n");
            var info = new SupplierSymbols("", SymbolCategory.eSC_INDEXOPTION).GetInfo(call, SymbolCategory.eSC_INDEXOPTION);
            File.Delete(list);
            byte[] bytes = SymbolInfoPack.SymbolInfo2Bytes(new[] { info });
            Assert.Equal(year + "0131", Encoding.Default.GetString(bytes, (int)Marshal.OffsetOf(typeof(SymbolInfo), "interval"), 8));
        }

        [Fact]
        public void MinuteHistoryFromYesterdaysSessionEndsWithTodaysBars()
        {
            // the session opened 3 hours ago and the one before closed 23 hours ago
            DateTime now = DateTime.UtcNow.AddHours(8);
            Run("session " + now.AddHours(-3).ToString("HH:mm", Inv) + "-" + now.AddHours(1).ToString("HH:mm", Inv));
            Run("history 5 GC1 future minute " + Exch(now.AddDays(-1).AddHours(-2)) + " " + Exch(now.AddMinutes(-10)) + " CME");
            var bars = Expect("SE_DATACHG 5 ", 30000).Split('|');
            DateTime last = DateTime.ParseExact(bars[bars.Length - 1].Substring(1, 19), "yyyy-MM-dd HH:mm:ss", Inv);
            Assert.True(last > now.AddHours(-3), "last bar " + last);
        }

        [Fact]
        public void TickTimesAndClosesOfTheSessions()
        {
            // Monday to Friday 08:45-13:45: a tick on Sunday goes back to Friday's close, one after a close to that close
            var taifex = new TradingSessions("5:1965,2265,0,0,1;3405,3705,0,0,1;4845,5145,0,0,1;6285,6585,0,0,1;7725,8025,0,0,1;");
            Assert.Equal(new DateTime(2026, 12, 18, 13, 44, 59), taifex.Fix2SessionTimeLocal(new DateTime(2026, 12, 20, 10, 0, 0)));
            Assert.Equal(new DateTime(2026, 12, 21, 13, 44, 59), taifex.Fix2SessionTimeLocal(new DateTime(2026, 12, 21, 15, 0, 0)));
            // Monday to Friday 08:00-24:00: a session closes the day it opens
            var late = new TradingSessions("5:1920,2880,0,0,1;3360,4320,0,0,1;4800,5760,0,0,1;6240,7200,0,0,1;7680,8640,0,0,1;");
            Assert.Equal(new DateTime(2026, 12, 21, 23, 59, 0), late.GetSessionCloseTime(new DateTime(2026, 12, 21, 10, 0, 0)));
        }
    }
}
