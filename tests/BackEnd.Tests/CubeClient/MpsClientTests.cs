using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Cube.Client.Connection;
using Cube.Client.MPSNet;
using MpsServer;
using Xunit;

namespace BackEnd.Tests.CubeClient
{
    public class MpsClientTests : IDisposable
    {
        private readonly Server _server = StartServer();

        /// <summary>The stub MPS server, in-process, on a free loopback port (ElsaVia keeps ports in a short).</summary>
        internal static Server StartServer()
        {
            var rnd = new Random();
            for (int i = 0; ; i++)
            {
                var s = new Server(rnd.Next(20000, 32767), new Dictionary<string, string> { { "demo", "pw" } });
                try { s.Start(); return s; }
                catch (SocketException) when (i < 20) { }
            }
        }

        internal static int DeadPort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            _server.Stop();
        }

        private MPSClient Connected()
        {
            var c = new MPSClient();
            Assert.True(c.Connect("127.0.0.1", _server.Port, 5000), "connect");
            return c;
        }

        private static T Take<T>(BlockingCollection<T> q, int ms = 5000)
        {
            T item;
            Assert.True(q.TryTake(out item, ms), "nothing arrived in time");
            return item;
        }

        [Fact]
        public void ConnectHandshakeCloseAndServerGoingAway()
        {
            var closed = new BlockingCollection<MPSCloseState>();
            var c = Connected();
            c.Closed += (s, e) => closed.Add(e.State);
            Assert.Equal(MPSCState.ConnectDone, c.State);
            c.Close();
            Assert.Equal(MPSCloseState.UserClose, Take(closed));
            Assert.False(c.IsConnect);

            c = Connected();
            c.Closed += (s, e) => closed.Add(e.State);
            _server.Stop();
            Assert.Equal(MPSCloseState.Offline, Take(closed));
            Assert.False(c.IsConnect);

            Assert.False(c.Connect("127.0.0.1", DeadPort(), 5000));
            Assert.Equal(MPSCloseState.ConnectingFail, Take(closed));
        }

        [Fact]
        public void RequestsSyncAndAsyncSuccessAndError()
        {
            var c = Connected();
            var ok = c.Request("Logon:Signon", 7, "ID=demo\tPwd=pw", 5000);
            Assert.True(ok.IsSuccess);
            Assert.Equal(7u, ok.RequestID);
            Assert.StartsWith("ID=demo\tDate=", ok.DataString);

            var bad = c.Request("Logon:Signon", 8, "ID=demo\tPwd=wrong", 5000);
            Assert.False(bad.IsSuccess);
            Assert.StartsWith("[S02]", bad.ErrorMessage);
            Assert.NotEqual(0, bad.State);

            var async = new BlockingCollection<MPSResponseItem>();
            c.Response += (s, e) => async.Add(e.ResponseItem);
            c.Request("Quot:Symbol", 9, "901=F");
            c.Request("No:Such", 10, "x");
            var two = new[] { Take(async), Take(async) }.OrderBy(r => r.RequestID).ToArray();
            Assert.Equal(new[] { 9u, 10u }, two.Select(r => r.RequestID));
            Assert.True(two[0].IsSuccess);
            Assert.Contains("F|", two[0].DataString);
            Assert.False(two[1].IsSuccess);
            c.Close();

            // through a link that hands on four bytes at a time the headers arrive in parts
            var relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            new Thread(() =>
            {
                using (var near = relay.AcceptTcpClient())
                using (var far = new TcpClient("127.0.0.1", _server.Port))
                {
                    near.NoDelay = true;
                    new Thread(() => { try { near.GetStream().CopyTo(far.GetStream()); } catch (Exception) { } }) { IsBackground = true }.Start();
                    var buf = new byte[4096];
                    try
                    {
                        for (int n; (n = far.GetStream().Read(buf, 0, buf.Length)) > 0; )
                            for (int i = 0; i < n; i += 4) { near.GetStream().Write(buf, i, Math.Min(4, n - i)); Thread.Sleep(20); }
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            var slow = new MPSClient();
            Assert.True(slow.Connect("127.0.0.1", ((IPEndPoint)relay.LocalEndpoint).Port, 5000), "connect in pieces");
            Assert.StartsWith("ID=demo\tDate=", slow.Request("Logon:Signon", 11, "ID=demo\tPwd=pw", 5000).DataString);
            slow.Close();
            relay.Stop();
        }

        [Fact]
        public void SubscribeBroadcastsUnsubscribeAndPublish()
        {
            var c = Connected();
            var got = new BlockingCollection<MPSSymbolItem>();
            c.Broadcast += (s, e) => got.Add(e.SymbolItem);
            c.Subscribe(true, 3010, "GC1");
            var first = Take(got);
            Assert.Equal(3010, first.SType);
            Assert.Equal("GC1", first.Symbol);
            var f1 = first.DataString.Split('\t');
            var f2 = Take(got).DataString.Split('\t');
            Assert.True(double.Parse(f1[1]) > 0);
            Assert.True(long.Parse(f2[3]) > long.Parse(f1[3]), "total volume rises");

            c.Subscribe(false, 3010, "GC1");
            Thread.Sleep(500);
            while (got.TryTake(out first)) { }
            Assert.False(got.TryTake(out first, 3000), "no broadcast after unsubscribe");

            var other = Connected();
            c.Subscribe(true, 9, "NEWS");
            Thread.Sleep(300);
            other.Publish("NEWS", 9, "hello");
            var news = Take(got);
            Assert.Equal("NEWS", news.Symbol);
            Assert.Equal("hello", news.DataString);
            c.Close();
            other.Close();
        }

        [Fact]
        public void SysMessagesAndHeartbeat()
        {
            int saved = MPSClient.HeartbeatSecond;
            try
            {
                MPSClient.HeartbeatSecond = 1;
                _server.IdleSeconds = 3;
                var c = Connected();
                var msgs = new BlockingCollection<MPSSysMessageItem>();
                c.SysMessage += (s, e) => msgs.Add(e.SysMessageItem);
                var closed = new BlockingCollection<MPSCloseState>();
                c.Closed += (s, e) => closed.Add(e.State);
                Assert.Equal(1, _server.SysMessage(10, "重複登入"));
                var m = Take(msgs);
                Assert.Equal(10u, m.MessageID);
                Assert.Equal("重複登入", m.DataString);

                // the heartbeat starts with the first packet sent; from then on the idle client stays
                c.Subscribe(true, 1, "none");
                var silent = Connected();
                var silentClosed = new BlockingCollection<MPSCloseState>();
                silent.Closed += (s, e) => silentClosed.Add(e.State);
                Assert.Equal(MPSCloseState.Offline, Take(silentClosed, 8000));
                Assert.True(c.IsConnect);
                Assert.Empty(closed);
                c.Close();
            }
            finally
            {
                MPSClient.HeartbeatSecond = saved;
            }
        }

        [Fact]
        public void LargePayloadsTravelCompressedAndEncodedBothWays()
        {
            var c = Connected();
            var got = new BlockingCollection<MPSSymbolItem>();
            c.Broadcast += (s, e) => got.Add(e.SymbolItem);
            c.Subscribe(true, 9, "BIG");
            Thread.Sleep(300);
            var big = string.Concat(Enumerable.Range(0, 1500).Select(i => i + ","));
            Assert.True(big.Length > 2048);
            c.Publish("BIG", 9, big);
            Assert.Equal(big, Take(got).DataString);

            var day = DateTime.UtcNow.AddHours(8).Date.AddDays(-1).AddHours(12); // a window inside one day: yesterday from noon
            var ticks = c.Request("Quot:poop", 1, "901=R\t011=GC1\t905=T\t400\t401\t405\t409\t410\t407\t408\t902="
                + day.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "-" + day.AddMinutes(30).ToString("HH:mm:ss", CultureInfo.InvariantCulture) + "\t", 5000);
            var lines = ticks.DataString.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.True(ticks.Data.Length > 2048);
            Assert.InRange(lines.Length, 899, 901);
            Assert.True(string.CompareOrdinal(lines[0].Split('\t')[1], lines[lines.Length - 1].Split('\t')[1]) > 0, "newest first");
            c.Close();
        }

        [Fact]
        public void EventHandlerOnUiThreadCanMakeSyncRequest()
        {
            // events reach the UI thread by BeginInvoke: a Connected handler there may wait for a reply
            var ready = new ManualResetEvent(false);
            Control ui = null;
            var thread = new Thread(() => { ui = new Control(); ui.CreateControl(); ready.Set(); Application.Run(); });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne(5000);
            var c = new MPSClient(ui);
            var answer = new BlockingCollection<string>();
            c.Connected += (s, e) =>
            {
                var r = c.Request("Logon:Signon", 1, "ID=demo\tPwd=pw", 4000);
                answer.Add(r == null ? "timeout" : r.DataString);
            };
            c.ConnectAsync("127.0.0.1", _server.Port);
            Assert.StartsWith("ID=demo", Take(answer, 8000));
            c.Close();

            // without one a handler runs on the socket's thread: it may wait for the UI thread while that sets one
            var free = new MPSClient();
            var inside = new ManualResetEvent(false);
            free.Connected += (s, e) => { inside.Set(); answer.Add(ui.BeginInvoke((MethodInvoker)delegate { }).AsyncWaitHandle.WaitOne(3000) ? "ui" : "deadlock"); };
            ui.BeginInvoke((MethodInvoker)delegate { inside.WaitOne(5000); free.InvokeControl = ui; });
            free.ConnectAsync("127.0.0.1", _server.Port);
            Assert.Equal("ui", Take(answer, 8000));
            free.Close();
            ui.BeginInvoke((MethodInvoker)ui.Dispose); // the loop stays: on Mono ExitThread quits the first message loop of the process
        }

        [Fact]
        public void ConnectionCenterRoutesByServiceAndRotatesServers()
        {
            var cc = new ConnectionCenter();
            var joined = new List<string>();
            var left = new List<string>();
            var states = new BlockingCollection<string>();
            cc.Join += (s, e) => joined.Add(e.Connection.Name);
            cc.Leave += (s, e) => left.Add(e.Connection.Name);
            cc.StateChange += (s, e) => states.Add(((ConnectionBase)s).Name + ":" + e.State);
            var live = new IPEndPoint(IPAddress.Loopback, _server.Port);
            var quotes = new MPSConnection("quotes", null, new[] { new IPEndPoint(IPAddress.Loopback, DeadPort()), live }, 1);
            var logon = new MPSConnection("logon", null, new[] { live }, 2);
            cc.Add(quotes);
            cc.Add(logon);
            Assert.Equal(new[] { "quotes", "logon" }, joined);
            var got = new BlockingCollection<BroadcastItem>();
            cc.Subscribe(1, "2330", 1010, (sender, item) => got.Add(item));

            Assert.Equal(2, cc.AllConnect());
            var seen = new List<string>();
            while (seen.Count(x => x.EndsWith(":ConnectComplete")) < 2)
                seen.Add(Take(states));
            Assert.Contains("quotes:ConnectComplete", seen);
            Assert.Equal(live, quotes.CurrentServer);

            Assert.True(cc.Request(2, "Logon:Signon", "ID=demo\tPwd=pw", 5000).IsSuccess);
            var async = new BlockingCollection<ResponseItem>();
            cc.Request(2, "Logon:Signon", "ID=demo\tPwd=no", "state", (sender, item) => async.Add(item));
            var r = Take(async);
            Assert.False(r.IsSuccess);
            Assert.Equal("state", r.StateObject);
            Assert.Throws<NoServiceConnectException>(() => cc.Request(4, "Logon:Signon", "", 1000));

            var b = Take(got);
            Assert.Equal("2330", b.Symbol);
            Assert.Equal(1010, b.SType);

            Assert.Equal(2, cc.AllClose());
            cc.Remove("quotes");
            Assert.Equal(new[] { "quotes" }, left);
        }
    }
}
