// Stands in for the OEM broker framework's market side (Cubic.CSTC, Cubic.CSTC.TW): the order and trader types the
// trading center passes, the symbol table of the markets a broker supports, and SimBroker, an in-process market:
// prices move, market orders fill at the current price, limit orders rest until the price crosses them, cancels,
// rejects (not connected, unknown symbol, no quantity); each account's cash balance follows the realised P/L of its fills.
using System;
using System.Collections.Generic;
using ATPluginInterfaceInterop;

namespace Cubic.CSTC
{
    public enum OrderPType { ptMKT, ptLMT, ptSTP, ptSTPLMT }
    public enum OrderSide { osBuy, osSell }
    public enum OrderEntryType { oeNew, oeCover }
    public enum APOrderState { Working, PartFilled, Filled, Cancelled, Rejected }

    public struct SNewOrder
    {
        public string Symbol_;
        public OrderSide Side_;
        public OrderPType PType_;
        public OrderEntryType EntryType_;
        public int Qty_;
        public double Price_;          // limit price, or the stop price of a stop / stop-limit order
        public double StopLimitPrice_; // the limit price of a stop-limit order
        public bool WashOrderFlag;
    }

    public class APTrader
    {
        public int ID;
        public string Account;
        public string Symbol;
        public string StrategyName;
        public string SymbolMarket;
    }

    public class APOrder
    {
        public int ID;
        public APTrader Trader;
        public SNewOrder Order;
        public APOrderState State;
        public bool Held;      // kept by the client, not sent to the broker
        public int FilledQty;
        public double AvgPrice;
        public double LastPrice;
        public string Message = "";
        public bool IsFinal { get { return State == APOrderState.Filled || State == APOrderState.Cancelled || State == APOrderState.Rejected; } }
    }

    public class PluginControl
    {
        public PluginControl(MTPA_ITradingPlugin plugin) { Plugin = plugin; }
        public MTPA_ITradingPlugin Plugin { get; private set; }
    }

    public class SimBroker
    {
        public readonly string Name;
        public double StartBalance = 1000000;
        public event Action<APOrder> OrderChanged;
        public event Action<string, double> PriceChanged;
        readonly Dictionary<string, double> prices = new Dictionary<string, double>();
        readonly List<APOrder> resting = new List<APOrder>();
        readonly Dictionary<string, double[]> holdings = new Dictionary<string, double[]>(); // account|symbol: quantity, average price
        readonly Dictionary<string, double> realised = new Dictionary<string, double>();
        readonly Random random = new Random();
        public bool Connected { get; private set; }
        public string[] Accounts { get; private set; }

        public SimBroker(string name) { Name = name; Accounts = new string[0]; }

        public bool Connect(string user, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(user)) { error = "no user"; return false; }
            Accounts = new[] { user + "-F", user + "-S" };
            Connected = true;
            return true;
        }

        public void Disconnect() { Connected = false; }

        public double Balance(string account)
        {
            double pl;
            realised.TryGetValue(account, out pl);
            return StartBalance + pl;
        }

        public double Price(string symbol)
        {
            double p;
            if (prices.TryGetValue(symbol, out p)) return p;
            TW.MarketSymbol s;
            if (!TW.MarketLoader.TryGet(symbol, out s)) return double.NaN;
            prices[symbol] = s.RefPrice;
            return s.RefPrice;
        }

        public void SetPrice(string symbol, double price)
        {
            prices[symbol] = price;
            foreach (APOrder o in resting.ToArray())
                if (o.Order.Symbol_ == symbol && (o.Order.Side_ == OrderSide.osBuy ? price <= o.Order.Price_ : price >= o.Order.Price_))
                    Fill(o, price);
            if (PriceChanged != null) PriceChanged(symbol, price);
        }

        // one random step of one tick for each symbol that has a price
        public void Move()
        {
            foreach (string symbol in new List<string>(prices.Keys))
            {
                TW.MarketSymbol s;
                double tick = TW.MarketLoader.TryGet(symbol, out s) ? s.Tick : 1;
                SetPrice(symbol, Math.Round(prices[symbol] + (random.Next(3) - 1) * tick, 4));
            }
        }

        public bool Place(APOrder o, out string reject)
        {
            reject = null;
            double price = Price(o.Order.Symbol_);
            if (!Connected) reject = "not connected";
            else if (double.IsNaN(price)) reject = "unknown symbol " + o.Order.Symbol_;
            else if (o.Order.Qty_ <= 0) reject = "quantity must be positive";
            else if (o.Order.PType_ == OrderPType.ptSTP || o.Order.PType_ == OrderPType.ptSTPLMT) reject = "stop orders are not taken";
            if (reject != null)
            {
                o.State = APOrderState.Rejected;
                o.Message = reject;
                return false;
            }
            o.State = APOrderState.Working;
            if (o.Order.PType_ == OrderPType.ptMKT
                || (o.Order.Side_ == OrderSide.osBuy ? price <= o.Order.Price_ : price >= o.Order.Price_))
                Fill(o, price);
            else
            {
                resting.Add(o);
                Raise(o);
            }
            return true;
        }

        public bool Cancel(APOrder o)
        {
            if (!resting.Remove(o)) return false;
            o.State = APOrderState.Cancelled;
            Raise(o);
            return true;
        }

        void Fill(APOrder o, double price)
        {
            resting.Remove(o);
            o.AvgPrice = o.LastPrice = price;
            o.FilledQty = o.Order.Qty_;
            o.State = APOrderState.Filled;
            Book(o.Trader.Account, o.Order.Symbol_, o.Order.Side_ == OrderSide.osBuy ? o.FilledQty : -o.FilledQty, price);
            Raise(o);
        }

        // a fill against the account's holding: what it closes is realised at the big point value
        void Book(string account, string symbol, int qty, double price)
        {
            double[] h;
            if (!holdings.TryGetValue(account + "|" + symbol, out h)) holdings.Add(account + "|" + symbol, h = new double[2]);
            TW.MarketSymbol s;
            double bpv = TW.MarketLoader.TryGet(symbol, out s) ? s.BigPointValue : 1, pl;
            double closed = Math.Sign(qty) == -Math.Sign(h[0]) ? Math.Min(Math.Abs(qty), Math.Abs(h[0])) : 0;
            realised.TryGetValue(account, out pl);
            realised[account] = pl + closed * (price - h[1]) * Math.Sign(h[0]) * bpv;
            if (closed == 0) h[1] = (h[1] * Math.Abs(h[0]) + price * Math.Abs(qty)) / (Math.Abs(h[0]) + Math.Abs(qty));
            else if (Math.Abs(qty) > closed) h[1] = price;
            h[0] += qty;
        }

        void Raise(APOrder o) { if (OrderChanged != null) OrderChanged(o); }
    }
}

namespace Cubic.CSTC.TW
{
    [Flags]
    public enum MarketSupport { Futures = 1, Stocks = 2, Foreign = 4 }

    public class MarketSymbol
    {
        public string Exchange, Name, Market;
        public double BigPointValue, RefPrice, Tick;
        public MarketSymbol(string exchange, string name, string market, double bpv, double refPrice, double tick)
        {
            Exchange = exchange; Name = name; Market = market; BigPointValue = bpv; RefPrice = refPrice; Tick = tick;
        }
    }

    // the symbol table of the markets a broker supports; broker symbol names are "EXCHANGE.NAME"
    public static class MarketLoader
    {
        static readonly Dictionary<string, MarketSymbol> symbols = new Dictionary<string, MarketSymbol>();

        public static void Initialize(object owner, MarketSupport support)
        {
            lock (symbols)
            {
                if ((support & MarketSupport.Futures) != 0)
                {
                    Add(new MarketSymbol("TAIFEX", "TXF", "台灣期貨", 200, 17000, 1));
                    Add(new MarketSymbol("TAIFEX", "MXF", "台灣期貨", 50, 17000, 1));
                }
                if ((support & MarketSupport.Stocks) != 0)
                    Add(new MarketSymbol("TWSE", "2330", "台灣證券", 1000, 600, 1));
                if ((support & MarketSupport.Foreign) != 0)
                    Add(new MarketSymbol("CME", "ES", "CME", 50, 4500, 0.25));
            }
        }

        static void Add(MarketSymbol s) { symbols[s.Exchange + "." + s.Name] = s; }

        public static bool TryGet(string brokerSymbolName, out MarketSymbol s)
        {
            lock (symbols) return symbols.TryGetValue(brokerSymbolName ?? "", out s);
        }
    }
}
