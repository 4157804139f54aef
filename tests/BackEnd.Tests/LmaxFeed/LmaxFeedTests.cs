using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Com.Lmax.Api;
using FenraDorProxy.interop;
using IxteTo.DataFeeds;
using LMAX.Common;
using LMAX.DataFeed;
using Xunit;

namespace BackEnd.Tests.LmaxFeed
{
    // The host's side of the data feed: every call-back recorded as (what, id, data).
    sealed class Sink : ItsSupplierListener, ItsSupplierListener2, ItsStatusLineListener, ItsSymbolListSupplierListener, ItsDOMListener, ILogWriter
    {
        public readonly List<Tuple<string, int, object>> Events = new List<Tuple<string, int, object>>();

        void Add(string what, int id, object data) { lock (Events) Events.Add(Tuple.Create(what, id, data)); }

        public object[] Of(string what, int id) { lock (Events) return Events.Where(e => e.Item1 == what && e.Item2 == id).Select(e => e.Item3).ToArray(); }

        public void WaitFor(Func<bool> done, string what, int ms = 15000)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.ElapsedMilliseconds > ms) throw new TimeoutException(what);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public void Status(int Id, int Mode, int Date, int Time, int Status) { Add("Status", Id, (ConnectionStatus)Status); }
        public void OnEvent(int Id, tagSupplierEvent Event, object Data) { Add(Event.ToString(), Id, Data); }
        public void StatusLine(int Id, object Data) { Add("StatusLine", Id, Data); }
        public void DataChanged(int Id, object Data) { Add("Symbols", Id, Data); }
        public void StatusChanged(int Id, int Status, string Message) { Add("SymbolsStatus", Id, Status + " " + Message); }
        public void UpdateDOM(int Id, SDOMRow[] Rows) { Add("DOM", Id, Rows); }
        public void Initialize(string Source, string Name) { Add("LogInit", 0, Source + " " + Name); }
        public void LogText(string Text) { Add("Log", 0, Text); }
    }

    public class LmaxFeedTests : IDisposable
    {
        readonly FenraDor feed;
        readonly Sink sink = new Sink();

        public LmaxFeedTests()
        {
            ParamsStorage.Save(new LoginParams("https://127.0.0.1/feed", "demo", "demo", ProductType.Demo), "Feed");
            feed = new FenraDor();
            feed.Initialize(sink);
            feed.Advise(sink);
        }

        public void Dispose() { feed.Dispose(); }

        static unsafe T[] Read<T>(object data) where T : unmanaged
        {
            var bytes = (byte[])data;
            var items = new T[bytes.Length / sizeof(T)];
            fixed (T* p = items) Marshal.Copy(bytes, 0, (IntPtr)p, items.Length * sizeof(T));
            return items;
        }

        static void Dates(DateTime t, out int date, out int time) { Utils.DateTime2JulianDate(t, out date, out time); }

        void Realtime(int id, string symbol, DateTime finish)
        {
            int date, time;
            Dates(finish, out date, out time);
            feed.AdviseRealtime(id, id, 0, 0, symbol, "", 12, 1, 1, 200, 0, "", date, time, "", "", "");
        }

        // a dialog the host's user answers: fills login and password (if given) and presses OK or Cancel
        static string title;

        static DialogAnswer<LoginParamsDlg> AnswerDialog(bool ok, string user = null)
        {
            return new DialogAnswer<LoginParamsDlg>(dlg =>
            {
                title = dlg.Text;
                if (user != null) { dlg.Controls["tbLogin"].Text = user; dlg.Controls["tbPassword"].Text = "demo"; }
                ((Button)(ok ? dlg.AcceptButton : dlg.CancelButton)).PerformClick();
            });
        }

        [Fact]
        public void Properties_DialogSavesUnderFeed_CancelledLoginGivesOfflineNotNull()
        {
            ParamsStorage.Save(new LoginParams("https://127.0.0.1/feed", "", "", ProductType.Demo), "Feed");
            COMException e;
            using (AnswerDialog(false))
                e = Assert.Throws<COMException>(() => Realtime(1, "EUR/USD", DateTime.UtcNow.AddHours(1)));
            Assert.Contains("logged in", e.Message);
            Assert.Equal(ConnectionStatus.eCS_OFFLINE, sink.Of("Status", 1).Single());

            using (AnswerDialog(true, "demo"))
                feed.ShowProperties(0);
            Assert.Equal("demo", ParamsStorage.Load("Feed").UserName);
            Assert.Equal("LMAX Data Feed Configuration", title);
            Realtime(2, "EUR/USD", DateTime.UtcNow.AddHours(1));
            sink.WaitFor(() => sink.Of("Status", 2).Contains(ConnectionStatus.eCS_ONLINE), "online");
        }

        [Fact]
        public void InitializeAdvise_LogAndFirstConnectedReachTheFeed()
        {
            sink.WaitFor(() => sink.Of("LogInit", 0).Length > 0, "log init");
            Assert.Equal("TSSupplier DORSANIX", sink.Of("LogInit", 0).Single());
            Realtime(1, "EUR/USD", DateTime.UtcNow.AddHours(1));
            sink.WaitFor(() => sink.Of("Log", 0).Contains("Connection established."), "first Connected");
            sink.WaitFor(() => sink.Of("se_Update", 1).Length > 0, "update");
            Assert.Equal(ConnectionStatus.eCS_ONLINE, sink.Of("Status", 1).First());
        }

        [Fact]
        public void Capabilities()
        {
            object answer;
            feed.GetResolutions(1, 0, 0, "EUR/USD", "", 12, 0, "", out answer);
            Assert.Equal(new uint[] { 1 }, answer);
            feed.GetResolutions(0, 0, 0, "EUR/USD", "", 12, 0, "", out answer);
            Assert.Equal(new uint[] { 1, 2, 4 }, answer);
            feed.GetFields(0, 0, 0, "EUR/USD", "", 12, 1, 1, 0, "", out answer);
            Assert.Equal(new uint[] { 202, 200, 201 }, answer);
            int ok;
            feed.IsProvide(0, 0, 12, 1, (int)Resolution.eR_DAY, 201, out ok);
            Assert.Equal(1, ok);
            feed.IsProvide(0, 0, 12, 5, (int)Resolution.eR_MINUTE, 201, out ok);
            Assert.Equal(0, ok);
            feed.IsProvide(1, 0, 12, 1, (int)Resolution.eR_MINUTE, 201, out ok);
            Assert.Equal(0, ok);
            feed.GetProperty(tagSupplierProperties.sp_HistoryReverseOrder, out answer);
            Assert.Equal(false, answer);
            Assert.Equal(0x80BBB, feed.ProvideStatusLine);
            Assert.Equal("DORSANIX", feed.Name);
            Assert.Equal("My Connection Name №0", feed.get_ConnectionName(0));
        }

        [Fact]
        public void History_TicksMinutesDays()
        {
            var day = DateTime.UtcNow.Date.AddDays(-7);
            while (day.DayOfWeek != DayOfWeek.Wednesday) day = day.AddDays(-1);
            var from = day.AddHours(10);
            foreach (var r in new[] { Tuple.Create(1, from, from.AddMinutes(2)), Tuple.Create(2, from, from.AddHours(1)), Tuple.Create(4, day.AddDays(-9), day) })
            {
                int d1, t1, d2, t2, id = r.Item1;
                Dates(r.Item2, out d1, out t1);
                Dates(r.Item3, out d2, out t2);
                feed.AdviseHistory(id, id, 0, 0, "EUR/USD", "", 12, 1, id, 201, 0, "", d1, t1, d2, t2, "", "", "");
                sink.WaitFor(() => sink.Of("se_Complete", id).Length > 0, "history " + id);
            }
            var ticks = sink.Of("se_DataChanged", 1).SelectMany(Read<STick2>).ToArray();
            Assert.Equal(24, ticks.Length); // one every 5 s
            Assert.All(ticks, t => Assert.InRange(new DateTime(t.Ticks), from, from.AddMinutes(2)));
            var minutes = sink.Of("se_DataChanged", 2).SelectMany(Read<SBar2>).ToArray();
            Assert.Equal(60, minutes.Length);
            Assert.All(minutes, b => Assert.True(b.Low <= b.Open && b.Open <= b.High && b.Low <= b.Close && b.Close <= b.High));
            var days = sink.Of("se_DataChanged", 4).SelectMany(Read<SBarEx2>).ToArray();
            Assert.Equal(7, days.Length); // the weekdays
            Assert.Equal(ConnectionStatus.eCS_ONLINE, sink.Of("Status", 4).Single());
        }

        [Fact]
        public void Realtime_TicksUntilFinish_UnadviseStops()
        {
            Realtime(1, "EUR/USD", DateTime.UtcNow.AddSeconds(1));
            sink.WaitFor(() => sink.Of("se_Complete", 1).Length > 0, "complete");
            Assert.True(sink.Of("se_DataChanged", 1).SelectMany(Read<STick2>).All(t => t.Price > 1 && t.Status == 0x2A));
            feed.UnadviseTransaction(1);
            Realtime(2, "GBP/USD", DateTime.UtcNow.AddHours(1));
            sink.WaitFor(() => sink.Of("se_DataChanged", 2).Length > 1, "ticks");
            feed.UnadviseTransaction(2);
            int n = sink.Of("se_DataChanged", 1).Length + sink.Of("se_DataChanged", 2).Length;
            Thread.Sleep(600);
            Application.DoEvents();
            Assert.Equal(n, sink.Of("se_DataChanged", 1).Length + sink.Of("se_DataChanged", 2).Length);
        }

        [Fact]
        public void StatusLine_AndDepth()
        {
            feed.AdviseStatusLine(1, 0, 0, "EUR/USD", "", 12, 1, 1, 201, 0, "", "", "");
            feed.SubscribeDOM(sink, new SDOMRequest { TransactionId = 2, SymbolName = "CLSP" });
            sink.WaitFor(() => sink.Of("StatusLine", 1).Length > 0 && sink.Of("DOM", 2).Length > 0, "status line and depth");
            var sl = (object[,])sink.Of("StatusLine", 1)[0];
            Assert.Equal(StatusLineFields.TS_STATUS_LINE_BID, sl[0, 6]);
            Assert.True((double)sl[1, 6] < (double)sl[1, 8] && (double)sl[1, 3] <= (double)sl[1, 2]);
            var rows = (SDOMRow[])sink.Of("DOM", 2)[0];
            Assert.Equal(rows[0].Ask, rows[0].BestAsk);
            Assert.Equal(128 | 7, rows[0].Flags);
            Assert.True(rows.Single(r => r.BestBid != 0).Bid < rows[0].Ask);
        }

        [Fact]
        public void Symbols_LookupNoSymbolsAndCategories()
        {
            feed.AdviseSymbolList(sink);
            feed.AdviseSymbolListTransaction(1, new[] { "SYMBOL_NAME", "SEC_TYPE" }, new[] { "eur", "eSC_FOREX" });
            feed.AdviseSymbolListTransaction(2, new[] { "SYMBOL_NAME", "SEC_TYPE" }, new[] { "XYZ", "eSC_FOREX" });
            var si = Read<SymbolInfo>(sink.Of("Symbols", 1).Single()).Single();
            unsafe { Assert.Equal("EUR/USD", new string(si.symbol_name)); }
            Assert.Equal(5, si.sessions_num);
            Assert.Equal("-1 No Symbols", sink.Of("SymbolsStatus", 2).Single());
            ItsSymbolListSupplier list = feed;
            list.IsSymbolCategorySupported("eSC_FOREX");
            Assert.Equal(1, Assert.Throws<COMException>(() => list.IsSymbolCategorySupported("eSC_STOCK")).ErrorCode);
            Assert.Throws<COMException>(() => list.IsShortSymbolNames("eSC_FOREX"));
            // an unknown symbol: the host hears it is unresolved
            Assert.Throws<COMException>(() => Realtime(3, "XXX/YYY", DateTime.UtcNow.AddHours(1)));
            sink.WaitFor(() => sink.Of("Status", 3).Length > 0, "unresolved");
            Assert.Equal(ConnectionStatus.eCS_No_SYMBOL, sink.Of("Status", 3).Single());
        }

        [Fact]
        public void UnInitialize_StopsEverything()
        {
            Realtime(1, "EUR/USD", DateTime.UtcNow.AddHours(1));
            sink.WaitFor(() => sink.Of("se_DataChanged", 1).Length > 0, "ticks");
            feed.Unadvise(); // the host's order: the transaction is still open
            feed.UnInitialize();
            Thread.Sleep(300);
            Application.DoEvents();
            int n = sink.Of("se_DataChanged", 1).Length;
            Thread.Sleep(600);
            Application.DoEvents();
            Assert.Equal(n, sink.Of("se_DataChanged", 1).Length);
            feed.Dispose();
        }

        [Fact]
        public void UnInitialize_AfterLogout_LetsEveryTransactionGo()
        {
            Realtime(1, "EUR/USD", DateTime.UtcNow.AddHours(1));
            Realtime(2, "GBP/USD", DateTime.UtcNow.AddHours(1));
            feed.Service.Connection.Logout();
            feed.UnInitialize();
        }

        [Fact]
        public void Realtime_SharedTransaction_UnadvisedIdCanBeAdvisedAgain()
        {
            var finish = DateTime.UtcNow.AddHours(1);
            Realtime(1, "EUR/USD", finish);
            Realtime(2, "EUR/USD", finish); // the same request: one transaction for both ids
            feed.UnadviseTransaction(2);
            Realtime(2, "EUR/USD", finish);
            sink.WaitFor(() => sink.Of("Status", 2).Length > 1, "second advise of 2");
        }

        [Fact]
        public void History_DaysWithOtherSessions_AreMadeWithTheirSessions()
        {
            var day = DateTime.UtcNow.Date.AddDays(-7);
            int d1, t1, d2, t2;
            Dates(day.AddDays(-9), out d1, out t1);
            Dates(day, out d2, out t2);
            // both at once: the second asks while the first still loads
            feed.AdviseHistory(1, 1, 0, 0, "EUR/USD", "", 12, 1, 4, 201, 0, "", d1, t1, d2, t2, "", "", "");
            feed.AdviseHistory(2, 2, 0, 0, "EUR/USD", "", 12, 1, 4, 201, 0, "", d1, t1, d2, t2, "session", "", "");
            sink.WaitFor(() => sink.Of("se_Complete", 1).Length > 0 && sink.Of("se_Complete", 2).Length > 0, "history");
            Func<int, long[]> times = id => sink.Of("se_DataChanged", id).SelectMany(Read<SBarEx2>).Select(b => b.Ticks).ToArray();
            Assert.NotEmpty(times(2));
            Assert.Empty(times(1).Intersect(times(2))); // without sessions the bars keep their own times
        }
    }
}
