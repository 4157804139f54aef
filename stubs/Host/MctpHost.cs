// Host stand-in for 009_MCTP (with 004_XSim and the OEM framework stand-in stubs/Cubic): creates MCTP.TallaLio.ImplMCTP,
// its properties window and the broker-login object with `new` (the host would create them through COM), implements the
// host's trading-plug-in side (MTPA_HOST_ITradingPlugin and the event interfaces), prints what arrives and drives the
// plug-in from typed commands. The broker is the in-process market of stubs/Cubic: nothing leaves the process.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ATPluginInterfaceInterop;
using Microsoft.Win32;

namespace Host
{
    public class MctpHost : PluginHost, MTPA_HOST_ITradingPlugin, MTPA_HOST_ITradingPluginEvents, MTPA_HOST_ITradingPluginEvents3
    {
        public MCTP.TallaLio.ImplMCTP Plugin;
        public string Root;
        string[] answer = { "exit" };
        readonly System.Collections.Generic.Queue<string[]> logins = new System.Collections.Generic.Queue<string[]>();
        System.Threading.Timer timer;
        int answering;
        readonly System.Collections.Generic.Dictionary<int, MTPA_SOrder3> placed = new System.Collections.Generic.Dictionary<int, MTPA_SOrder3>();

        public override string Name { get { return "mctp"; } }

        public object ConnectionParams { get; set; }
        public object TraderAdditionalParams { get; set; }
        object MTPA_HOST_ITradingPlugin.Plugin { get { return Plugin; } }

        public override void Start()
        {
            // the host's installation folder, where the plug-in writes its log
            Root = Path.Combine(Path.GetTempPath(), "mctp-host") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Root);
            foreach (string product in new[] { "TallaLio MultiCharts64", "TallaLio MultiCharts" })
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\IxteTo\" + product))
                    k.SetValue("RootDirectory", Root);
            // the host's user: answers the login and properties dialogs a moment after they open, on the dialog's own
            // thread (Mono's WinForms timers fire only on the thread that made them, which a modal loop may not be)
            timer = new System.Threading.Timer(_ =>
            {
                Form open = null;
                try { open = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && (f is Fenvivia.BrokerLoginDlg || f is Fenvivia.TraderAdditionalParamsForm)); }
                catch (InvalidOperationException) { }
                if (open != null && System.Threading.Interlocked.Exchange(ref answering, 1) == 0)
                    open.BeginInvoke((MethodInvoker)delegate { try { Answer(); } finally { answering = 0; } });
            }, null, 200, 200);
            Plugin = new MCTP.TallaLio.ImplMCTP();
            MTPA_ITradingPluginInfo info = Plugin;
            Print("mctp created: PropertyWindowCLSID={0} OrdresProcessingBasis={1}", info.PropertyWindowCLSID, info.OrdresProcessingBasis);
            Print("mctp ready: login <user>|- [<password> [save]] [then login ..|exit|setup] | exit | setup | month | version <reply> | window | defaults | properties ok [<strategy> <account>]|cancel | " +
                "moves <ms> | init | connect <user> | disconnect | accounts | symbol <symbol> | subscribe <symbol> | unsubscribe <symbol> | price <symbol> <price> | " +
                "place <trader> <symbol> buy|sell market|limit|stop|stoplimit <qty> [<price> [<limit>]] [oco <group>] | cancel <trader> <id> | modify <trader> <id> <qty> <price> [<limit>] | " +
                "updates orders|positions|accounts | uninit");
        }

        public override void Stop()
        {
            timer.Dispose();
            Plugin.Uninitialize();
        }

        void Answer()
        {
            var login = Application.OpenForms.OfType<Fenvivia.BrokerLoginDlg>().FirstOrDefault(f => f.Visible);
            if (login != null)
            {
                Print("login dialog: user={0} server={1}", login.Controls.Find("txtUsername", true)[0].Text, ((ComboBox)login.Controls.Find("comboBoxServer", true)[0]).SelectedIndex);
                answer = logins.Count > 0 ? logins.Dequeue() : new[] { "exit" }; // told nothing more (e.g. refused): the user gives up
                if (answer[0] == "login" && answer.Length > 1)
                {
                    if (answer[1] != "-") login.Controls.Find("txtUsername", true)[0].Text = answer[1];
                    login.Controls.Find("txtPassword", true)[0].Text = answer.Length > 2 ? answer[2] : "";
                    ((CheckBox)login.Controls.Find("chkSaveName", true)[0]).Checked = answer.Length > 3;
                }
                typeof(Fenvivia.BrokerLoginDlg).GetMethod(answer[0] == "login" ? "labelLogin_Click" : answer[0] == "setup" ? "labelSetup_Click" : "labelExit_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(login, new object[] { login, EventArgs.Empty });
                return;
            }
            var props = Application.OpenForms.OfType<Fenvivia.TraderAdditionalParamsForm>().FirstOrDefault(f => f.Visible);
            if (props == null) return;
            Print("properties dialog '{0}': strategy={1} account={2}", props.Text, props.Controls["strategy"].Text, props.Controls["account"].Text);
            if (answer.Length > 2)
            {
                props.Controls["strategy"].Text = answer[1];
                props.Controls["account"].Text = answer[2];
            }
            (answer[0] == "ok" ? props.OK : props.Cancel).PerformClick();
        }

        static double Num(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

        MTPA_SOrder3 Order(string[] a, int at)
        {
            var o = new MTPA_SOrder3 { Action = a[at] == "sell" ? MTPA_OrdrActn.MTOA_Sell : MTPA_OrdrActn.MTOA_Buy, Quantity = int.Parse(a[at + 2]),
                Type = MTPA_OrdrType.MTOT_Entry, TIFType = MTPA_OrdrTimeInForce.MTIF_TIF_DAY };
            switch (a[at + 1])
            {
                case "limit": o.Category = MTPA_OrdrCtgry.MTOC_Limit; o.LimitPrice = Num(a[at + 3]); break;
                case "stop": o.Category = MTPA_OrdrCtgry.MTOC_Stop; o.StopPrice = Num(a[at + 3]); break;
                case "stoplimit": o.Category = MTPA_OrdrCtgry.StopLimit; o.StopPrice = Num(a[at + 3]); o.LimitPrice = Num(a[at + 4]); break;
                case "market": o.Category = MTPA_OrdrCtgry.MTOC_Market; break;
                default: o.Category = MTPA_OrdrCtgry.MTPA_ORDER_MIT; break;
            }
            int oco = Array.IndexOf(a, "oco");
            if (oco > 0) o.OCOGroupID = int.Parse(a[oco + 1]);
            return o;
        }

        public override bool Command(string cmd, string[] a)
        {
            MTPA_ITradingPluginPropertiesWindow2 window = new MCTP.TallaLio.TallaLioPropertyDlg();
            switch (cmd)
            {
                case "login":
                case "exit":
                case "setup":
                    logins.Clear();
                    foreach (string said in string.Join(" ", new[] { cmd }.Concat(a)).Split(new[] { " then " }, StringSplitOptions.None))
                        logins.Enqueue(said.Split(' '));
                    string user, pass;
                    bool ok = new BelnoNo.TallaLio.BelnoNo().ShowLoginDialog(out user, out pass);
                    Print("login: {0} user={1} password={2}", ok, user, pass.Length > 0 ? "(given)" : "");
                    break;
                case "month": Print("month: {0}", new BelnoNo.TallaLio.BelnoNo().getmonth()); break;
                case "version":
                    var infos = new Fenvivia.ComponentInfos();
                    infos.setComponetInfo(a[0]);
                    Print("version: pass={0} dialog={1} args={2}", infos.VerCheckIsPass, infos.IsShowDialog, infos.CallArgs);
                    break;
                case "window": Print("window: PropertyWindowCLSID={0}", ((MTPA_ITradingPluginInfo)window).PropertyWindowCLSID); break;
                case "defaults":
                    window.SetDefaultProperties(this, new MTPA_MCSymbolInfo2());
                    Print("defaults: {0}", Params());
                    break;
                case "properties":
                    answer = a;
                    Print("properties: {0} {1}", window.ShowProperties(0, this, new MTPA_MCSymbolInfo2()), Params());
                    break;
                case "moves": Plugin.PriceMoveInterval = int.Parse(a[0]); break;
                case "init": Plugin.Initialize(this); break;
                case "uninit": Plugin.Uninitialize(); break;
                case "connect": Plugin.Connect(ConnectionParams = a[0]); break;
                case "disconnect": Plugin.Disconnect(); break;
                case "accounts":
                    Print("accounts: {0} | names: {1} | account property: {2}", string.Join(",", Plugin.Accounts), string.Join(",", Plugin.AccountNames),
                        Plugin.get_Property(1, TraderAdditionalParams, MTPA_TraderProperties.MP_TPRT_ACCOUNT));
                    break;
                case "symbol":
                    MTPA_MCSymbolInfo2 info = Plugin.get_MCSymbolInfo(a[0]);
                    Print("symbol {0}: {1} {2} {3} bpv={4} tick={5} -> {6}", a[0], info.SymbolExchange, info.SymbolName, info.SymbolCategory, info.BigPointValue, info.PriceScale, Plugin.get_BrokerSymbolName(info));
                    break;
                case "subscribe": Plugin.SubscribeToRT(a[0]); break;
                case "unsubscribe": Plugin.UnsubscribeFromRT(a[0]); break;
                case "price": Plugin.Broker.SetPrice(a[0], Num(a[1])); break;
                case "place":
                    MTPA_SOrder3 order = Order(a, 2);
                    int id = Plugin.PlaceOrder(int.Parse(a[0]), a[1], null, TraderAdditionalParams, order);
                    placed[id] = order;
                    Print("placed: {0}", id);
                    break;
                case "cancel": Plugin.CancelOrder(int.Parse(a[0]), int.Parse(a[1])); break;
                case "modify":
                    MTPA_SOrder3 o;
                    placed.TryGetValue(int.Parse(a[1]), out o);
                    o.Quantity = int.Parse(a[2]);
                    if (o.Category == MTPA_OrdrCtgry.MTOC_Limit) o.LimitPrice = Num(a[3]);
                    else o.StopPrice = Num(a[3]);
                    if (a.Length > 4) o.LimitPrice = Num(a[4]);
                    Plugin.ModifyOrder(int.Parse(a[0]), int.Parse(a[1]), null, null, TraderAdditionalParams, o, MTPA_ModifiableOrderFields.MP_MOF_PRICE | MTPA_ModifiableOrderFields.MP_MOF_QUANTITY);
                    break;
                case "updates":
                    Plugin.RequestUpdates(a[0] == "orders" ? MTPA_UpdatableItems.MP_UPDT_ORDERS : a[0] == "positions" ? MTPA_UpdatableItems.MP_UPDT_MARKETPOSITIONS : MTPA_UpdatableItems.MP_UPDT_ACCOUNTS);
                    break;
                default: return false;
            }
            return true;
        }

        #region the host's events

        public void OnMessage(MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message) { Print("message {0} {1}: {2}", Type, Code, Message); }
        public void OnMessage(ErrorProcessingActions Action, MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message) { OnMessage(Type, Code, Message); }
        public void OnMessage(int TraderId, MTPA_MessageType Type, MTPA_ErrorCodes Code, string Message) { OnMessage(Type, Code, Message); }
        public void OnRealTime(string BrokerSymbolName, MTPA_RTPriceType PriceType, double Price) { Print("rt {0} {1} {2}", BrokerSymbolName, PriceType, Price); }
        public void OnConnectionState(MTPA_ConnectionState State, string Message) { Print("connection {0}: {1}", State, Message); }

        public void OnOrderState(string BrokerSymbolName, string Account, int OrderID, MTPA_SOrder3 Order, MTPA_OrdrsStatus State,
            int FilledContracts, double AvgFillPrice, double LastFillPrice, string BrokerOrderID, string Message)
        {
            Print("order {0} {1} {2} {3} {4} {5} {6} lmt={7} stp={8}: {9} filled={10} avg={11} broker={12} {13}", OrderID, BrokerSymbolName, Account,
                Order.Action, Order.Category, Order.Quantity, Order.OCOGroupID, Order.LimitPrice, Order.StopPrice, State, FilledContracts, AvgFillPrice, BrokerOrderID, Message);
        }

        public void OnAccountUpdates(string Account, MTPA_AccountAttribites Attribute, double Value) { Print("account {0} {1} {2}", Account, Attribute, Value); }
        public void OnAccountUpdatesEx(string Account, string Name, string Value) { Print("account {0} {1} {2}", Account, Name, Value); }
        public void OnMarketPosition(string BrokerSymbolName, string Account, int Contracts, double AvgPrice) { Print("position {0} {1} {2} avg={3}", BrokerSymbolName, Account, Contracts, AvgPrice); }
        public void OnPositionUpdates(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, object Value) { Print("position {0} {1} {2} {3}", BrokerSymbolName, Account, Attribute, Value); }
        public void OnPositionUpdates2(string BrokerSymbolName, string Account, MTPA_PositionAttribites Attribute, object Value, string Currency) { Print("position {0} {1} {2} {3} {4}", BrokerSymbolName, Account, Attribute, Value, Currency); }

        #endregion

        string Params()
        {
            var p = TraderAdditionalParams as Fenvivia.TraderAdditionalParams;
            return p == null ? "TraderAdditionalParams=null" : string.Format("TraderAdditionalParams strategy={0} account={1}", p.StrategyName, p.Account);
        }
    }
}
