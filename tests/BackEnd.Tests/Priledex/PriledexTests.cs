using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace BackEnd.Tests.Priledex
{
    /// <summary>`Host.exe priledex` in a process of its own (the class needs a message loop, which WinForms under Mono
    /// keeps per process): typed commands in, the printed events out.</summary>
    sealed class Session : IDisposable
    {
        readonly Process host;
        readonly List<string> lines = new List<string>();
        readonly string user;

        public Session(string user)
        {
            this.user = user;
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe");
            host = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" priledex")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            });
            host.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            host.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add("stderr: " + e.Data); };
            host.BeginOutputReadLine();
            host.BeginErrorReadLine();
        }

        public string[] Lines() { lock (lines) return lines.ToArray(); }

        /// <summary>The first line from <paramref name="from"/> on matching the pattern, waiting up to ten seconds.</summary>
        public Match Wait(string pattern, int from = 0)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(10); ; Thread.Sleep(50))
            {
                Match m = Lines().Skip(from).Select(l => Regex.Match(l, pattern)).FirstOrDefault(x => x.Success);
                if (m != null) return m;
                Assert.True(DateTime.UtcNow < end, "no line " + pattern + " among:\n" + string.Join("\n", Lines()));
            }
        }

        /// <summary>Runs a command; returns what it answered (ok, fail, request N) and the line count before it.</summary>
        public string Call(string command, out int from)
        {
            from = Lines().Length;
            host.StandardInput.WriteLine(command);
            return Wait("^" + command.Split(' ')[0] + " -> (.+)", from).Groups[1].Value;
        }

        public string Call(string command) { int from; return Call(command, out from); }

        /// <summary>Connects and returns the front E-mini contract, once the contract lists are in.</summary>
        public string Connect()
        {
            Assert.Equal("ok", Call("connect " + user + " pw"));
            Wait("^OnConnected");
            return Wait(@"^OnContractData FutureContract (ES\w+) ").Groups[1].Value;
        }

        public void Dispose()
        {
            try { host.StandardInput.WriteLine("quit"); }
            catch (IOException) { } // the host has already gone; the lines say why
            if (!host.WaitForExit(10000)) host.Kill();
        }
    }

    public class PriledexTests
    {
        [Fact]
        public void Connect_login_disconnect_and_failed_login_then_retry()
        {
            using (var s = new Session("conn"))
            {
                s.Connect();
                s.Wait("^OnAccountList A-conn$");
                s.Wait("^OnAvgPositionChanged A-conn contract= size=0 .* USD$");
                Assert.Equal("ok", s.Call("disconnect"));
                s.Wait("^OnDisconnected unexpected=False");
                Assert.DoesNotContain(s.Lines().TakeWhile(l => !l.StartsWith("OnDisconnected")), l => l.StartsWith("OnError"));
                Assert.Equal("ok", s.Call("uninit"));
            }
            using (var s = new Session("conn"))
            {
                Assert.Equal("ok", s.Call("connect conn"));
                s.Wait("^OnConnectFailed InvalidUserOrPassword");
                Assert.DoesNotContain("OnConnected", s.Lines());
                s.Connect(); // the retry with a password reports each event once
                s.Call("accounts");
                Assert.Single(s.Lines(), "OnConnected");
            }
        }

        [Fact]
        public void Accounts_and_positions_report()
        {
            using (var s = new Session("acc"))
            {
                string es = s.Connect();
                int from;
                Assert.Equal("ok", s.Call("accounts", out from));
                s.Wait("^OnAccountList A-acc$", from);
                Assert.Equal("ok", s.Call("positions " + es, out from));
                s.Wait($"^OnAvgPositionChanged A-acc contract={es} size=0 ", from);
            }
        }

        [Fact]
        public void Contract_status_lookup_and_symbol_list()
        {
            using (var s = new Session("ctr"))
            {
                string es = s.Connect();
                int from;
                Assert.Equal("ok", s.Call("ready " + es));
                Assert.Equal("fail", s.Call("ready AAPL", out from));
                s.Wait("^OnContractStatus AAPL ready=False", from);
                s.Wait("^OnContractData EquityContract AAPL .* id=0", from);
                s.Wait("^OnContractStatus AAPL ready=True", from);
                Assert.Equal("ok", s.Call("lookup GBP forex", out from));
                s.Wait("^OnContractData ForexContract GBP/USD ", from);
                s.Call("ready ZZZZ", out from);
                s.Wait("^OnContractData EquityContract ZZZZ .* id=-1", from);
                Assert.Equal("ok", s.Call("symbols", out from));
                s.Wait($"^OnContractData FutureContract {es} ", from);
            }
        }

        [Fact]
        public void Subscribe_quotes_ticks_minutes_and_depth()
        {
            using (var s = new Session("sub"))
            {
                string es = s.Connect();
                int from;
                foreach (string type in new[] { "status", "tick", "minute", "dom" })
                    Assert.Equal("ok", s.Call($"subscribe {es} {type}"));
                s.Wait($"^OnPriceChanged {es} SubscrType_Status last=");
                s.Wait($"^OnPriceChanged {es} SubscrType_Tick last=");
                s.Wait($"^OnPriceChanged {es} SubscrType_Minute last=");
                s.Wait($"^OnDOMChanged {es} rows=5 flags=(1023|2047) "); // every E_DOMFlag to DOMLast, DOMLastSize once volume moved
                Assert.Equal("ok", s.Call($"unsubscribe {es} status"));
                Assert.Equal("fail", s.Call($"unsubscribe {es} status"));
                Assert.Equal("ok", s.Call("prices", out from));
                s.Wait($"^OnPriceChanged {es} SubscrType_Status ", from);
            }
        }

        [Fact]
        public void History_ticks_minutes_and_days_carry_the_request_id()
        {
            using (var s = new Session("hist"))
            {
                string es = s.Connect();
                Assert.StartsWith("request ", s.Call($"history 101 {es} tick 2026-11-30 2026-11-30T00:10"));
                Assert.StartsWith("request ", s.Call($"history 102 {es} minute 2026-11-30 2026-11-30T01:00"));
                Assert.StartsWith("request ", s.Call($"history 103 {es} day 2026-11-30 2026-12-07"));
                s.Wait($"^OnTicksReceived id=101 {es} 41 ticks first 2026-11-30 00:00:00 ");
                s.Wait($"^OnBarsReceived id=102 MinuteHistory {es} 60 bars first 2026-11-30 00:00:00 ");
                s.Wait($"^OnBarsReceived id=103 DayHistory {es} 6 bars first 2026-11-30 00:00:00 ");
            }
        }

        [Fact]
        public void Place_market_limit_and_crossed_stop_orders()
        {
            using (var s = new Session("ord"))
            {
                string es = s.Connect();
                s.Call($"subscribe {es} status");
                s.Wait($"^OnPriceChanged {es} SubscrType_Status");
                Assert.Equal("ok", s.Call($"order 601 {es} buy 2 market"));
                s.Wait($"^OnOrderState id=601 broker=\\d+ {es} A-ord OrderSent<-OrderNone buy MarketOrder");
                s.Wait("^OnOrderState id=601 .* OrderWorking<-OrderAccepted ");
                s.Wait("^OnOrderFilled id=601 .* qty=2 .* filled=2/2");
                s.Wait($"^OnAvgPositionChanged A-ord contract={es} size=2 ");
                Assert.Equal("ok", s.Call($"order 602 {es} buy 1 limit 1"));
                s.Wait("^OnOrderState id=602 .* OrderWorking<-OrderAccepted buy LimitOrder .* price=1 ");
                Assert.Equal("ok", s.Call($"order 603 {es} sell 1 stop 99999"));
                s.Wait("^OnOrderState id=603 .* OrderSent<-OrderNone sell MarketOrder ");
                s.Wait("^OnOrderFilled id=603 .* qty=1 ");
                Assert.DoesNotContain(s.Lines(), l => l.StartsWith("OnOrderFilled id=602 "));
            }
        }

        [Fact]
        public void Modify_and_cancel_order()
        {
            using (var s = new Session("mod"))
            {
                string es = s.Connect();
                s.Call($"order 701 {es} sell 1 limit 99999");
                s.Wait("^OnOrderState id=701 .* OrderWorking<-OrderAccepted ");
                Assert.Equal("ok", s.Call($"order 701 {es} sell 1 limit 88888"));
                s.Wait("^OnOrderState id=701 .* OrderWorking<-OrderWorking sell LimitOrder .* price=88888 ");
                Assert.Equal("ok", s.Call("cancel 701"));
                s.Wait("^OnOrderState id=701 .* OrderCancelled<-");
                Assert.Equal("fail", s.Call($"modify 701 {es} sell 1 limit 77777"));
                Assert.Equal("fail", s.Call("cancel 799"));
            }
        }

        [Fact]
        public void Oco_sends_two_legs_cancels_the_rest_and_the_other_leg_on_fill()
        {
            using (var s = new Session("oco"))
            {
                string es = s.Connect();
                Assert.Equal("ok", s.Call($"oco {es} 1 801:buy:stop:1 802:sell:stop:2 803:sell:stop:3"));
                s.Wait("^OnOrderState id=803 broker=-1 .* OrderCancelled<-");
                s.Wait("^OnOrderState id=802 broker=\\d+ .* OrderWorking<-");
                s.Wait("^OnOrderFilled id=801 .* qty=1 ");
                s.Wait("^OnOrderState id=802 broker=\\d+ .* OrderCancelled<-");
                Assert.DoesNotContain(s.Lines(), l => l.StartsWith("OnOrderState id=803 ") && !l.StartsWith("OnOrderState id=803 broker=-1 "));
            }
        }

        [Fact]
        public void Replay_of_orders_and_pnl()
        {
            using (var s = new Session("rep"))
            {
                string es = s.Connect();
                s.Call($"order 901 {es} buy 1 limit 1");
                s.Wait("^OnOrderState id=901 .* OrderWorking<-OrderAccepted ");
                int from;
                Assert.Equal("ok", s.Call("replay all", out from));
                s.Wait("^OnOrderState id=901 .* OrderWorking<-OrderWorking ", from);
                s.Wait("^OnAvgPositionChanged A-rep contract= size=0 .* USD$", from);
            }
        }
    }
}
