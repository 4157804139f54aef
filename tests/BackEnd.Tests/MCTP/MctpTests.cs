using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Host;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests.MCTP
{
    /// <summary>Drives the MCTP plug-in through the host stand-in (Host.exe mctp) on a thread with a message loop.</summary>
    sealed class Session : IDisposable
    {
        // one message loop for all sessions: under Mono a second loop on a new thread never runs once a first has ended
        static readonly Lazy<SynchronizationContext> Loop = new Lazy<SynchronizationContext>(() =>
        {
            SynchronizationContext context = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(context = new WindowsFormsSynchronizationContext());
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return context;
        });
        readonly List<string> lines = new List<string>();
        readonly SynchronizationContext ui = Loop.Value;
        public readonly MctpHost Host = new MctpHost();

        public Session(bool connect = true)
        {
            PluginHost.Output = s => { lock (lines) lines.Add(s); };
            ui.Send(_ => Host.Start(), null);
            if (connect) Run("moves 0", "init", "connect DEMO");
        }

        public void Run(params string[] commands)
        {
            foreach (string c in commands)
            {
                string[] w = c.Split(' ');
                Exception error = null;
                ui.Send(_ => { try { Assert.True(Host.Command(w[0], w.Skip(1).ToArray())); } catch (Exception e) { error = e; } }, null);
                if (error != null) throw error;
            }
        }

        /// <summary>The first output line after <paramref name="from"/> matching the pattern, waiting up to ten seconds.</summary>
        public Match Wait(string pattern, int from = 0)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(10); ; Thread.Sleep(50))
            {
                lock (lines)
                    foreach (string l in lines.Skip(from))
                    {
                        Match m = Regex.Match(l, pattern);
                        if (m.Success) return m;
                    }
                Assert.True(DateTime.UtcNow < end, "no line matching " + pattern + " in:\n" + Text(0));
            }
        }

        public string Text(int from) { lock (lines) return string.Join("\n", lines.Skip(from)); }

        public int Count { get { lock (lines) return lines.Count; } }

        public int Place(string args)
        {
            int at = Count;
            Run("place " + args);
            return int.Parse(Wait(@"^placed: (\d+)", at).Groups[1].Value);
        }

        public string WashOrders()
        {
            object wm = typeof(global::MCTP.BaseImplMCTP).GetField("washMachine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.Plugin);
            return ((global::MCTP.WashMachine)wm).getCurrentOrders();
        }

        public void Dispose() { ui.Send(_ => Host.Stop(), null); }
    }

    public class MctpTests
    {
        [Fact]
        public void LoginDialogHandsBackTheUserAndRemembersNameAndServer()
        {
            const string key = global::MCTP.TallaLio.ImplMCTP.CommonRegKey;
            Registry.CurrentUser.DeleteSubKeyTree(key + @"\ConnectionParams", false);
            using (var s = new Session(false))
            {
                s.Run("login demo secret save");
                s.Wait("^login: True user=DEMO password=\\(given\\)");
                s.Run("login - other", "month");
                s.Wait("^login dialog: user=DEMO server=0", 3);
                s.Wait("^month: " + DateTime.Today.Month);
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(Application.LocalUserAppDataPath, "MCLogZip"), "*.zip"));
                // a second server in the broker settings and no remembered choice: the dialog keeps the settings' choice
                new Fenvivia.BrokerConnectionParams { new Fenvivia.BrokerConnectionParam(true, "backup", "", "", "", "", "", "") }.Save(key);
                int at = s.Count;
                s.Run("login x y", "exit");
                s.Wait("^login dialog: user= server=1", at);
                s.Wait("^login: True user=X", at);
                s.Wait("^login: False user= password=$", at);
            }
        }

        [Fact]
        public void VersionCheckPassesOrAsksForTheUpdate()
        {
            using (var s = new Session(false))
            {
                File.Copy(typeof(Ionic.Zip.ZipFile).Assembly.Location, s.Host.Root + "TallaLioMCTP.dll", true);
                s.Run("version BK,0.1.0.0,0");
                s.Wait(@"^version: pass=True dialog=False args=下單元件,1\.16\.0\.4ab8c0,0\.1\.0\.0,0,http");
                s.Run("version BK,99.0.0.0,1");
                s.Wait(@"^version: pass=False dialog=True args=下單元件,1\.16\.0\.4ab8c0,99\.0\.0\.0,1,http");
                // an entry without its update state is compared too; without the root key the default folder serves,
                // and a component missing there is offered the update
                s.Run("version BK,99.0.0.0");
                s.Wait(@"^version: pass=True dialog=True args=下單元件,1\.16\.0\.4ab8c0,99\.0\.0\.0,3,http");
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\IxteTo\TallaLio MultiCharts", false);
                s.Run("version BK,0.1.0.0,1");
                s.Wait(@"^version: pass=False dialog=True args=下單元件,,0\.1\.0\.0,1,@");
            }
        }

        [Fact]
        public void PluginAndPropertiesWindowNameTheirWindowAndTraderProperties()
        {
            using (var s = new Session(false))
            {
                s.Wait("^mctp created: PropertyWindowCLSID=\\{F1791D2E-BA71-4b10-BB28-AC08373A926B\\} OrdresProcessingBasis=MTPA_ONE_ORDER_ONE_MESSAGE");
                s.Run("window", "defaults", "properties ok S1 A-9", "properties cancel");
                s.Wait("^window: PropertyWindowCLSID=\\{F1791D2E-BA71-4b10-BB28-AC08373A926B\\}$");
                s.Wait("^defaults: TraderAdditionalParams strategy= account=$");
                s.Wait("^properties: True TraderAdditionalParams strategy=S1 account=A-9");
                s.Wait("^properties dialog .*: strategy=S1 account=A-9");
                s.Wait("^properties: False TraderAdditionalParams strategy=S1 account=A-9");
            }
        }

        [Fact]
        public void ConnectsReportsAccountsAndPositionsAndDisconnects()
        {
            using (var s = new Session())
            {
                s.Wait("^connection CS_CONNECTED");
                s.Run("accounts");
                s.Wait("^accounts: DEMO-F,DEMO-S \\| names: DEMO-F,DEMO-S \\| account property: DEMO-F");
                s.Place("1 TAIFEX.TXF buy market 2");
                s.Wait("FILLED filled=2 avg=17000");
                s.Run("updates positions", "price TAIFEX.TXF 17010");
                s.Wait("^position TAIFEX.TXF DEMO-F 2 avg=17000");
                s.Wait("^position TAIFEX.TXF DEMO-F PA_FLOATING_PL 4000 TWD");
                s.Run("updates accounts");
                s.Wait("^account DEMO-F MP_AA_FLOATING_PL 4000");
                s.Run("disconnect");
                s.Wait("^connection CS_DISCONNECTED");
            }
        }

        [Fact]
        public void HeldOrdersGoToTheBrokerWhenThePriceCrossesThem()
        {
            using (var s = new Session())
            {
                int limit = s.Place("1 TAIFEX.TXF sell limit 1 17010");
                int stop = s.Place("1 TAIFEX.TXF buy stop 1 17020");
                int stopLimit = s.Place("1 TAIFEX.TXF buy stoplimit 1 17030 17035");
                s.Wait($"^order {stopLimit} .*: MTPA_OS_PENDING");
                int at = s.Count;
                s.Run("price TAIFEX.TXF 17012");
                s.Wait($"^order {limit} .*PENDING .*broker order \\d+ replaced by \\d+", at);
                s.Wait($"^order {limit} .*FILLED filled=1 avg=17012", at);
                Assert.DoesNotMatch($"order ({stop}|{stopLimit}) .*replaced", s.Text(at));
                s.Run("price TAIFEX.TXF 17031");
                s.Wait($"^order {stop} .*FILLED filled=1 avg=17031", at);
                s.Wait($"^order {stopLimit} .*FILLED filled=1 avg=17031", at);
                // filled orders leave the wash machine
                Assert.Equal("下單機洗價中的Orders：", s.WashOrders());
            }
        }

        [Fact]
        public void CancelModifyAndRejections()
        {
            using (var s = new Session())
            {
                int id = s.Place("1 TAIFEX.TXF buy limit 2 16990");
                s.Run($"modify 1 {id} 3 16995");
                s.Wait($"^order {id} .* 3 0 lmt=16995 .*PENDING.* modified");
                s.Run($"cancel 1 {id}");
                s.Wait($"^order {id} .*CANCELLED");
                s.Run($"cancel 1 {id}");
                s.Wait($"^message .*WARNING MP_EC_FAILED: order {id} cannot be cancelled");
                int bad = s.Place("1 TAIFEX.NONE buy market 1");
                s.Wait($"^order {bad} .*FAILED.* unknown symbol TAIFEX.NONE");
                // a held stop whose send the broker refuses: rejected to the host with the reason, and out of the wash machine
                int stop = s.Place("1 TAIFEX.TXF buy stop 1 17020");
                s.Run("disconnect", "price TAIFEX.TXF 17025");
                s.Wait($"^order {stop} .*FAILED.* not connected");
                Thread.Sleep(300);
                Assert.Equal("下單機洗價中的Orders：", s.WashOrders());
            }
        }

        [Fact]
        public void ModifiedTriggeredStopLimitKeepsWorkingAsALimit()
        {
            using (var s = new Session())
            {
                int id = s.Place("1 TAIFEX.TXF buy stoplimit 3 16900 16895");
                s.Run("price TAIFEX.TXF 16901");
                s.Wait($"^order {id} .*replaced by");
                int at = s.Count;
                s.Run($"modify 1 {id} 5 16900 16899", "price TAIFEX.TXF 16899");
                s.Wait($"^order {id} .*FILLED filled=5 avg=16899", at);
            }
        }

        [Fact]
        public void OcoLegFillsAndTheOtherIsCancelled()
        {
            using (var s = new Session())
            {
                int stop = s.Place("1 TAIFEX.TXF sell stop 1 16980 oco 7");
                int limit = s.Place("1 TAIFEX.TXF sell limit 1 17050 oco 7");
                int other = s.Place("1 TAIFEX.TXF sell limit 1 17100");
                s.Run("price TAIFEX.TXF 17060");
                s.Wait($"^order {limit} .*FILLED filled=1 avg=17060");
                s.Wait($"^order {stop} .*CANCELLED");
                s.Run("updates orders");
                s.Wait($"^order {other} .*PENDING");
            }
        }

        [Fact]
        public void RealTimePricesForSubscribedSymbols()
        {
            using (var s = new Session())
            {
                s.Run("symbol TAIFEX.MXF", "subscribe TAIFEX.MXF", "price TAIFEX.MXF 17005", "unsubscribe TAIFEX.MXF", "price TAIFEX.MXF 17006");
                s.Wait("^symbol TAIFEX.MXF: TAIFEX MXF MTPA_MCSYMBOL_FUTURES bpv=50 tick=1 -> TAIFEX.MXF");
                s.Wait("^rt TAIFEX.MXF MTPA_RTT_LAST 17000");
                s.Wait("^rt TAIFEX.MXF MTPA_RTT_LAST 17005");
                Thread.Sleep(300);
                Assert.DoesNotContain("rt TAIFEX.MXF MTPA_RTT_LAST 17006", s.Text(0));
            }
        }

        [Fact]
        public void MessageBuilderEndsTagsWithSohAndTheMessageWithLf()
        {
            var m = new XSim.MessageBuilder(7, "NewOrder");
            m.Append("Symbol=TXF");
            m.Append("Qty=2");
            Assert.Equal("SeqNo=7\u0001Cmd=NewOrder\u0001Symbol=TXF\u0001Qty=2\n", Encoding.Default.GetString(m.ToSendBytes()));
            Assert.Equal(7u, m.MsgSeqNo);
        }
    }
}
