// Host stand-in for 008_PRILEDEX (`Host.exe priledex`): the host's side of ITS_APIInterface/ITS_APIEvents.
// It creates PRILEDEX.PRILEDEXClass with `new`, prints every event it raises and drives it from typed commands:
//   connect USER PASSWORD [SERVER PORT] | disconnect | uninit | accounts | positions CONTRACT | ready CONTRACT
//   lookup SYMBOL [base|future|option|forex|equity|index] | symbols | prices | replay pnl|orders|all
//   subscribe|unsubscribe CONTRACT [status|tick|minute|dom] | history ID CONTRACT tick|minute|day FROM TO
//   order|modify ID CONTRACT buy|sell QTY market|limit|stop|stoplimit [PRICE1 [PRICE2]] | cancel ID
//   oco CONTRACT QTY ID:buy|sell:TYPE:PRICE[:exit] ...   (orders go to the first account of OnAccountList)
using System;
using System.Globalization;
using System.Linq;
using PRILEDEX;

namespace Host
{
    public class PriledexHost : PluginHost
    {
        PRILEDEXClass api;
        string account = "";
        bool connected;

        public override string Name { get { return "priledex"; } }

        static string D(DateTime t) { return t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); }

        public override void Start()
        {
            api = new PRILEDEXClass();
            api.OnConnected += () => Print("OnConnected");
            api.OnConnectFailed += r => Print("OnConnectFailed {0}", r);
            api.OnDisconnected += u => Print("OnDisconnected unexpected={0}", u);
            api.OnAccountList += (codes, names) =>
            {
                if (codes.Length > 0) account = codes[0];
                Print("OnAccountList {0}", string.Join(",", codes));
            };
            api.OnError += m => Print("OnError {0}", m);
            api.OnContractStatus += (c, full, ready) => Print("OnContractStatus {0} ready={1}", c, ready);
            api.OnContractData += d => Print("OnContractData {0} {1} base={2} \"{3}\" exch={4} tick={5} exp={6:yyyy-MM-dd} id={7}",
                d.m_Type, d.m_Symbol, d.m_BaseSymbol, d.m_Description, d.m_Exchange, d.m_TickSize, d.m_ExpDate, d.m_ID);
            api.OnPriceChanged += rt =>
            {
                for (int i = 0; i < rt.m_ContractID.Length && !string.IsNullOrEmpty(rt.m_ContractID[i]); i++)
                    Print("OnPriceChanged {0} {1} last={2} x{3} bid={4} ask={5} vol={6} time={7}", rt.m_ContractID[i],
                        (OECSubscrType)rt.m_SubscrType[i], rt.m_Last[i], rt.m_LastVol[i], rt.m_Bid[i], rt.m_Ask[i], rt.m_TotalVol[i], D(rt.m_LastTime[i]));
            };
            api.OnDOMChanged += (c, rows) => Print("OnDOMChanged {0} rows={1} flags={2} {3}", c, rows.Id.Length, rows.Flags[0], string.Join(" ",
                Enumerable.Range(0, rows.Id.Length).Select(i => string.Format(CultureInfo.InvariantCulture, "[{0}x{1} | {2}x{3}]", rows.Bid[i], rows.BidSize[i], rows.Ask[i], rows.AskSize[i]))));
            api.OnTicksReceived += (info, t) => Print("OnTicksReceived id={0} {1} {2} ticks{3}", info.m_ID, info.m_Contract, t.m_Time.Length,
                t.m_Time.Length == 0 ? "" : string.Format(CultureInfo.InvariantCulture, " first {0} {1} last {2} {3}", D(t.m_Time[0]), t.m_Price[0], D(t.m_Time[t.m_Time.Length - 1]), t.m_Price[t.m_Time.Length - 1]));
            api.OnBarsReceived += (info, b) => Print("OnBarsReceived id={0} {1} {2} {3} bars{4}", info.m_ID, info.m_Type, info.m_Contract, b.m_Time.Length,
                b.m_Time.Length == 0 ? "" : string.Format(CultureInfo.InvariantCulture, " first {0} O={1} H={2} L={3} C={4} V={5} last {6} C={7}",
                    D(b.m_Time[0]), b.m_Open[0], b.m_High[0], b.m_Low[0], b.m_Close[0], b.m_Volume[0], D(b.m_Time[b.m_Time.Length - 1]), b.m_Close[b.m_Time.Length - 1]));
            api.OnOrderState += e => Print("OnOrderState id={0} broker={1} {2} {3} {4}<-{5} {6} {7} filled={8}/{9} avg={10} price={11} \"{12}\"",
                e.m_BaseData.m_IntOrderID, e.m_BaseData.m_BrokerOrderID, e.m_BaseData.m_Contract, e.m_BaseData.m_Account, e.m_OrderState, e.m_OldOrderState,
                e.m_BaseData.m_IsBuy ? "buy" : "sell", e.m_BaseData.m_Type, e.m_BaseData.m_FilledQuantity, e.m_BaseData.m_TotalQuantity, e.m_BaseData.m_AvgPrice, e.m_BaseData.m_Price, e.m_Text);
            api.OnOrderFilled += e => Print("OnOrderFilled id={0} broker={1} {2} {3} qty={4} price={5} commission={6} filled={7}/{8}",
                e.m_BaseData.m_IntOrderID, e.m_BaseData.m_BrokerOrderID, e.m_BaseData.m_Contract, e.m_BaseData.m_IsBuy ? "buy" : "sell",
                e.m_OrderFill.m_Quantity, e.m_OrderFill.m_Price, e.m_OrderFill.m_Commission, e.m_BaseData.m_FilledQuantity, e.m_BaseData.m_TotalQuantity);
            api.OnAvgPositionChanged += e => Print("OnAvgPositionChanged {0} contract={1} size={2} openPL={3} avg={4} cash={5} netliq={6} {7}",
                e.m_Account, e.m_Contract, e.m_Size, e.m_OpenPL, e.m_AvgOpenFillPrice, e.m_AccountCash, e.m_AccountNetLiq, e.m_Currency);
        }

        static double P(string[] a, int i) { return a.Length > i ? double.Parse(a[i], CultureInfo.InvariantCulture) : 0; }

        static OECOrderType Type(string s)
        {
            switch (s) { case "limit": return OECOrderType.LimitOrder; case "stop": return OECOrderType.StopOrder; case "stoplimit": return OECOrderType.StopLimitOrder; }
            return OECOrderType.MarketOrder;
        }

        OECOrderParams Order(int id, bool buy, int qty, string type, double price1, double price2)
        {
            OECOrderParams p = new OECOrderParams { m_IntOrderID = id, m_bBuy = buy, m_Quantity = qty, m_Type = Type(type), m_Price1 = price1, m_Price2 = price2, m_bEntry = true };
            p.m_AddParams.m_Account = account;
            p.m_AddParams.m_Flags = OECOrderTIF.OrderDAY;
            return p;
        }

        static OECDataInfo Subscr(string[] a)
        {
            string t = a.Length > 1 ? a[1] : "status";
            OECSubscrType type = t == "tick" ? OECSubscrType.SubscrType_Tick : t == "minute" ? OECSubscrType.SubscrType_Minute
                : t == "dom" ? OECSubscrType.SubscrType_DOM : OECSubscrType.SubscrType_Status;
            return new OECDataInfo { m_Contract = a[0], m_SubscrType = type, m_Interv = type == OECSubscrType.SubscrType_Minute ? 1 : 0, m_bUpdatable = true };
        }

        public override bool Command(string cmd, string[] a)
        {
            int ret;
            switch (cmd)
            {
                case "connect":
                    api.Initialize(new OECConnectParams { m_Login = a[0], m_Password = a.Length > 1 ? a[1] : "", m_Server = a.Length > 2 ? a[2] : "127.0.0.1", m_numPort = a.Length > 3 ? int.Parse(a[3]) : 9200 });
                    ret = api.Connect();
                    connected = true;
                    break;
                case "disconnect": ret = api.Disconnect(); connected = false; break;
                case "uninit": ret = api.UnInitialize(); break;
                case "accounts": ret = api.RequestAccountList(); break;
                case "positions": ret = api.RequestPositionInfo(a[0]); break;
                case "ready": ret = api.IsContractReady(a[0]); break;
                case "symbols": ret = api.RequestSymbolList(); break;
                case "prices": ret = api.SendCurrentPrices(); break;
                case "lookup":
                    string kind = a.Length > 1 ? a[1] : "base";
                    OECContractType type = kind == "future" ? OECContractType.FutureContract : kind == "option" ? OECContractType.OptionContract
                        : kind == "forex" ? OECContractType.ForexContract : kind == "equity" ? OECContractType.EquityContract
                        : kind == "index" ? OECContractType.IndexContract : OECContractType.BaseContract;
                    ret = api.RequestContractList(new OECContractData { m_Symbol = a[0], m_Type = type });
                    break;
                case "subscribe": ret = api.Subscribe(Subscr(a)); break;
                case "unsubscribe": ret = api.Unsubscribe(Subscr(a)); break;
                case "history":
                    ret = api.RequestHistory(new OECHistoryRequestParams
                    {
                        m_ID = int.Parse(a[0]), m_Contract = a[1],
                        m_Type = a[2] == "tick" ? OECHistoryType.TickHistory : a[2] == "day" ? OECHistoryType.DayHistory : OECHistoryType.MinuteHistory,
                        m_StartTime = DateTime.Parse(a[3], CultureInfo.InvariantCulture), m_FinishTime = DateTime.Parse(a[4], CultureInfo.InvariantCulture),
                    });
                    break;
                case "order":
                case "modify":
                    OECOrderParams op = Order(int.Parse(a[0]), a[2] == "buy", int.Parse(a[3]), a[4], P(a, 5), P(a, 6));
                    op.m_bModify = cmd == "modify";
                    ret = api.PlaceOrder(a[1], op);
                    break;
                case "cancel": ret = api.CancelOrder(int.Parse(a[0])); break;
                case "oco":
                    OECOrderCollParams coll = new OECOrderCollParams { m_CollType = OECOrderCollType.OCOBatch, m_Params = a.Skip(2).Select(leg =>
                    {
                        string[] f = leg.Split(':');
                        OECOrderParams p = Order(int.Parse(f[0]), f[1] == "buy", int.Parse(a[1]), f[2], P(f, 3), 0);
                        p.m_bEntry = !(f.Length > 4 && f[4] == "exit");
                        return p;
                    }).ToArray() };
                    ret = api.PlaceOrderColl(a[0], coll);
                    break;
                case "replay":
                    ret = api.StartReplay(a[0] == "pnl" ? OECReplayType.ReplayType_PnL : a[0] == "orders" ? OECReplayType.ReplayType_Orders : OECReplayType.ReplayType_All);
                    break;
                default:
                    return false;
            }
            Print("{0} -> {1}", cmd, cmd == "history" ? "request " + ret : ret == 1 ? "ok" : ret == 0 ? "fail" : ret.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        public override void Stop()
        {
            if (connected) api.Disconnect();
            api.UnInitialize();
        }
    }
}
