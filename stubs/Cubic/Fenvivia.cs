// Stands in for the OEM broker framework (Fenvivia): the trading center that a broker plug-in derives from
// (traders, order ids, the broker it is handed, broker events brought to the UI thread, moving prices, the log),
// the trader-properties dialog, the sign-in service and the broker connection settings kept in the registry.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Cubic.CSTC;
using Microsoft.Win32;
using ATPluginInterfaceInterop;

namespace Fenvivia
{
    public enum MessageLevel { Info, Warning, Critical, Exception }
    public enum BrokerCancelState { bcsSent, bcsCanceled, bcsNotFound, bcsFinal }
    public enum LayoutType { IB, TMI, TallaLioHtSimLayout }
    public enum SpecificBrokerEnum { None, WSP }

    public class CommonSettings
    {
        public double WashPriceRange = 0.5;
        public bool IsCheckWashPrice = true;
    }

    public class BaseTradingCenter
    {
        public CommonSettings CommonSettings = new CommonSettings();
        public int PriceMoveInterval = 1000; // ms between random price steps; 0: prices move only when set
        readonly SortedList<int, APTrader> traders = new SortedList<int, APTrader>();
        readonly Dictionary<int, APOrder> orders = new Dictionary<int, APOrder>();
        readonly Control invoker = new Control();
        readonly Timer mover = new Timer();
        int lastOrderID;
        string logDir, logName;

        public BaseTradingCenter(string logDir, string logName)
        {
            this.logDir = logDir;
            this.logName = logName;
            IntPtr h = invoker.Handle;
            mover.Tick += delegate { if (Broker != null && Broker.Connected) Broker.Move(); };
        }

        public SimBroker Broker { get; private set; }

        public void SetBroker(SimBroker broker)
        {
            Broker = broker;
            broker.OrderChanged += o => Post(() => OnBrokerOrder(o));
            broker.PriceChanged += (s, p) => Post(() => OnBrokerPrice(s, p));
        }

        // broker events reach the trading center on its own (UI) thread, after the call that raised them
        protected void Post(MethodInvoker m) { invoker.BeginInvoke(m); }

        protected virtual void OnBrokerOrder(APOrder order) { }
        protected virtual void OnBrokerPrice(string symbol, double price) { }

        protected void StartPriceMoves(bool on)
        {
            mover.Enabled = false;
            if (on && PriceMoveInterval > 0) { mover.Interval = PriceMoveInterval; mover.Enabled = true; }
        }

        public virtual void WriteLogMsg(MessageLevel level, string message)
        {
            Trace.WriteLine(level + ": " + message);
            try
            {
                Directory.CreateDirectory(logDir);
                lock (orders)
                    File.AppendAllText(Path.Combine(logDir, string.Format("{0}{1:yyyyMMdd}.log", logName, DateTime.Now)),
                        string.Format("{0:HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
            catch (Exception) { }
        }

        // may the wash machine send this client order now
        public virtual bool ChkForWM(int MCOrderID) { return true; }

        public APTrader AddTrader(int id, string account, string symbol, string strategyName)
        {
            APTrader t;
            if (!traders.TryGetValue(id, out t))
            {
                Cubic.CSTC.TW.MarketSymbol s;
                t = new APTrader { ID = id, Account = account, Symbol = symbol, StrategyName = strategyName,
                    SymbolMarket = Cubic.CSTC.TW.MarketLoader.TryGet(symbol, out s) ? s.Market : "" };
                traders.Add(id, t);
            }
            return t;
        }

        public bool TryGetTrader(int id, out APTrader trader) { return traders.TryGetValue(id, out trader); }

        public bool TryGetOrder(int id, out APOrder order) { return orders.TryGetValue(id, out order); }

        public void DeleteTrader(int id)
        {
            APTrader t;
            if (!traders.TryGetValue(id, out t)) return;
            foreach (APOrder o in new List<APOrder>(orders.Values))
                if (o.Trader == t && !o.IsFinal) CancelOrder(t, o.ID);
            traders.Remove(id);
        }

        APOrder NewOrder(APTrader trader, SNewOrder order)
        {
            APOrder o = new APOrder { ID = ++lastOrderID, Trader = trader, Order = order };
            if (string.IsNullOrEmpty(o.Order.Symbol_)) o.Order.Symbol_ = trader.Symbol;
            orders.Add(o.ID, o);
            return o;
        }

        public int PlaceOrder(APTrader trader, ref SNewOrder order, out APOrder newOrder, out string reject)
        {
            newOrder = NewOrder(trader, order);
            reject = null;
            if (Broker == null) { newOrder.State = APOrderState.Rejected; reject = newOrder.Message = "no broker"; }
            else if (!Broker.Place(newOrder, out reject)) reject = newOrder.Message;
            WriteLogMsg(MessageLevel.Info, string.Format("PlaceOrder {0} {1} {2} {3} {4}@{5} -> {6}", newOrder.ID, order.Symbol_, order.Side_, order.PType_, order.Qty_, order.Price_, reject ?? newOrder.State.ToString()));
            return newOrder.ID;
        }

        // a client-held order: it gets its id and stays working here until cancelled; nothing goes to the broker
        public int HoldOrder(APTrader trader, SNewOrder order, out APOrder newOrder)
        {
            newOrder = NewOrder(trader, order);
            newOrder.Held = true;
            newOrder.State = APOrderState.Working;
            APOrder o = newOrder;
            Post(() => OnBrokerOrder(o));
            return newOrder.ID;
        }

        public BrokerCancelState CancelOrder(APTrader trader, int APOrderID)
        {
            APOrder o;
            if (!orders.TryGetValue(APOrderID, out o) || o.Trader != trader) return BrokerCancelState.bcsNotFound;
            if (o.IsFinal) return BrokerCancelState.bcsFinal;
            if (o.Held)
            {
                o.State = APOrderState.Cancelled;
                Post(() => OnBrokerOrder(o));
                return BrokerCancelState.bcsCanceled;
            }
            return Broker != null && Broker.Cancel(o) ? BrokerCancelState.bcsSent : BrokerCancelState.bcsFinal;
        }
    }

    [Serializable]
    public class TraderAdditionalParams
    {
        public string StrategyName = "";
        public string Account = "";
    }

    public class TraderAdditionalParamsForm : Form
    {
        readonly TextBox strategy = new TextBox { Name = "strategy", Left = 100, Top = 10, Width = 160 };
        readonly ComboBox account = new ComboBox { Name = "account", Left = 100, Top = 40, Width = 160 };
        readonly Label layout = new Label { Left = 10, Top = 70, Width = 250 };
        public readonly Button OK = new Button { Text = "OK", Left = 100, Top = 100, DialogResult = DialogResult.OK };
        public readonly Button Cancel = new Button { Text = "Cancel", Left = 185, Top = 100, DialogResult = DialogResult.Cancel };

        public TraderAdditionalParamsForm()
        {
            Text = "Trader properties";
            ClientSize = new Size(275, 135);
            Controls.AddRange(new Control[] { new Label { Text = "Strategy", Left = 10, Top = 13 }, strategy,
                new Label { Text = "Account", Left = 10, Top = 43 }, account, layout, OK, Cancel });
            AcceptButton = OK;
            CancelButton = Cancel;
        }

        public TraderAdditionalParams TraderAdditionalParams { get; private set; }

        public void SetLayout(LayoutType type, bool isOEM)
        {
            layout.Text = type + (isOEM ? " (OEM)" : "");
        }

        public bool Execute(ulong parentHWND, PluginControl plugin, TraderAdditionalParams current, string regKey, bool readOnly)
        {
            TraderAdditionalParams = current ?? new TraderAdditionalParams();
            MTPA_ITraderPropertiesInfo info = plugin == null ? null : plugin.Plugin as MTPA_ITraderPropertiesInfo;
            if (info != null) account.Items.AddRange(info.Accounts);
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(regKey))
                strategy.Text = string.IsNullOrEmpty(TraderAdditionalParams.StrategyName) ? (string)k.GetValue("StrategyName", "") : TraderAdditionalParams.StrategyName;
            account.Text = TraderAdditionalParams.Account;
            strategy.ReadOnly = readOnly;
            if (ShowDialog(Control.FromHandle(new IntPtr((long)parentHWND))) != DialogResult.OK) return false;
            TraderAdditionalParams = new TraderAdditionalParams { StrategyName = strategy.Text, Account = account.Text };
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(regKey))
                k.SetValue("StrategyName", strategy.Text);
            return true;
        }
    }

    // the OEM sign-in service: non-empty credentials sign in and are handed back as the platform user
    public class BrokerLogin
    {
        public bool checkUpdata = false;

        public virtual bool CheckLogin(int server, string username, string password, out string MCusername, out string MCpassword)
        {
            bool ok = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
            MCusername = ok ? username.ToUpper() : "";
            MCpassword = ok ? password : "";
            WriteToLog(string.Format("CheckLogin server {0} user {1}: {2}", server, username, ok ? "OK" : "refused"));
            return ok;
        }

        public virtual void PropertySetting()
        {
            WriteToLog("PropertySetting");
        }

        public virtual void WriteToLog(string message)
        {
            try
            {
                string dir = Path.Combine(Application.LocalUserAppDataPath, "Logs");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "BrokerLogin.log"), DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
            }
            catch (Exception) { }
        }
    }

    public class BrokerConnectionParam
    {
        public bool Enabled;
        public string HostParam, Port, User, Address, Proxy, ProxyUser, ProxyPassword;

        public BrokerConnectionParam(bool enabled, string hostParam, string port, string user, string address, string proxy, string proxyUser, string proxyPassword)
        {
            Enabled = enabled; HostParam = hostParam; Port = port; User = user; Address = address; Proxy = proxy; ProxyUser = proxyUser; ProxyPassword = proxyPassword;
        }

        public override string ToString()
        {
            return string.Join("|", new[] { Enabled.ToString(), HostParam, Port, User, Address, Proxy, ProxyUser, ProxyPassword });
        }
    }

    // the broker connection settings, kept under <regKey>\ConnectionParams as one value per server
    public class BrokerConnectionParams : List<BrokerConnectionParam>
    {
        public static BrokerConnectionParams Load(string regKey)
        {
            BrokerConnectionParams list = new BrokerConnectionParams();
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(regKey + @"\ConnectionParams"))
                for (int i = 0; k != null && k.GetValue(i.ToString()) != null; i++)
                {
                    string[] f = k.GetValue(i.ToString()).ToString().Split('|');
                    if (f.Length == 8) list.Add(new BrokerConnectionParam(bool.Parse(f[0]), f[1], f[2], f[3], f[4], f[5], f[6], f[7]));
                }
            return list;
        }

        public void Save(string regKey)
        {
            Registry.CurrentUser.DeleteSubKeyTree(regKey + @"\ConnectionParams", false);
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(regKey + @"\ConnectionParams"))
                for (int i = 0; i < Count; i++) k.SetValue(i.ToString(), this[i].ToString());
        }
    }
}
