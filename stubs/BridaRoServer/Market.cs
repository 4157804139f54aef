// The small simulated market behind the BridaRo server stand-in: instruments whose prices move, an order book
// per account (market orders fill at once, limit orders when the price reaches them), positions and balances
// that follow the fills, and history computed from the request. Times on the wire are CET, as the client expects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BridaRoServer
{
    public class Instrument
    {
        public string Market, Isin, Code, Description, Name;
        public double Base, Tick, Price, Open, High, Low, Last;
        public long Volume;
        public int LastQty;
        public string Hash { get { return Market + "." + Isin + "." + Code; } }
        public double Ask { get { return Math.Round(Price + Tick, 4); } }
        public double Bid { get { return Math.Round(Price - Tick, 4); } }
    }

    public class Order
    {
        public int Id, Qty, Filled;
        public string Account, Time, State;
        public bool Buy;
        public double Limit;
        public Instrument Inst;
    }

    public class Position
    {
        public int Qty;
        public double AvgPrice;
    }

    public class Market
    {
        public static readonly string[] Accounts = { "ACC1", "ACC2" };
        public const double OpeningBalance = 100000;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public readonly List<Instrument> Instruments = new List<Instrument>
        {
            new Instrument { Market = "MTA", Isin = "IT0000000ENI", Code = "ENI", Description = "ENI ORDINARIA", Name = "ENI", Base = 14.5, Tick = 0.002 },
            new Instrument { Market = "MTA", Isin = "IT0000000UCG", Code = "UCG", Description = "UNICREDIT ORDINARIA", Name = "UCG", Base = 35.2, Tick = 0.005 },
            new Instrument { Market = "MTA", Isin = "IT0000000ISP", Code = "ISP", Description = "INTESA SANPAOLO ORDINARIA", Name = "ISP", Base = 4.1, Tick = 0.001 },
            new Instrument { Market = "IDEM", Isin = "FTSEMIB", Code = "FIB6", Description = "FTSE MIB FUT DIC6", Name = "FIB6F", Base = 43000, Tick = 5 },
        };
        public readonly Dictionary<int, Order> Orders = new Dictionary<int, Order>();
        public readonly Dictionary<string, Position> Positions = new Dictionary<string, Position>();   // account|hash
        public readonly Dictionary<string, double> Realized = new Dictionary<string, double>();        // account
        /// <summary>kind ("orders", "portfolio", "balance"), account, line</summary>
        public event Action<string, string, string> Publish = delegate { };
        readonly Random m_rnd = new Random();
        int m_next_id = 1000;

        public Market()
        {
            foreach (Instrument i in Instruments)
            {
                i.Price = i.Open = i.High = i.Low = i.Last = PriceAt(i, Server.CetNow());
                i.LastQty = 0;
            }
        }

        public Instrument Find(string hash)
        {
            hash = hash.Split(';')[0];
            return Instruments.FirstOrDefault(i => i.Hash == hash);
        }

        // the deterministic price path that history and the live price follow
        public static double PriceAt(Instrument i, DateTime cet)
        {
            double m = (cet - new DateTime(2000, 1, 1)).TotalMinutes;
            double p = i.Base * (1 + 0.03 * Math.Sin(m / (23 * 1440) * 2 * Math.PI) + 0.01 * Math.Sin(m / 437 * 2 * Math.PI)
                + 0.002 * Math.Sin(m / 11 * 2 * Math.PI));
            return Math.Round(Math.Round(p / i.Tick) * i.Tick, 4);
        }

        // one market step: prices move toward their path with noise, a trade prints, limit orders that are reached fill
        public List<Instrument> Step()
        {
            lock (this)
            {
                foreach (Instrument i in Instruments)
                {
                    double target = PriceAt(i, Server.CetNow());
                    i.Price = Math.Round(Math.Round((i.Price + (target - i.Price) * 0.2) / i.Tick + m_rnd.Next(-2, 3)) * i.Tick, 4);
                    i.LastQty = 100 * m_rnd.Next(1, 10);
                    i.Last = m_rnd.Next(2) == 0 ? i.Bid : i.Ask;
                    i.Volume += i.LastQty;
                    i.High = Math.Max(i.High, i.Last);
                    i.Low = Math.Min(i.Low, i.Last);
                }
                foreach (Order o in Orders.Values.Where(o => o.State == "IMMESSO").ToList())
                {
                    if (o.Buy ? o.Inst.Ask <= o.Limit : o.Inst.Bid >= o.Limit)
                        Fill(o, o.Buy ? o.Inst.Ask : o.Inst.Bid);
                }
                return Instruments;
            }
        }

        public string QuoteLine(Instrument i)
        {
            return string.Join("|", new[] { i.Hash, F(i.Ask), F(i.Bid), (500 + i.Volume % 900).ToString(), (700 + i.Volume % 500).ToString(),
                F(i.Open), F(i.High), F(i.Low), F(i.Last), i.Volume.ToString() });
        }

        public string TradeLine(Instrument i)
        {
            return i.Hash + "|" + F(i.Last) + "|" + i.LastQty + "|" + Server.CetNow().ToString("HH:mm:ss", Inv);
        }

        public string DepthLine(Instrument i)
        {
            StringBuilder sb = new StringBuilder(i.Hash);
            for (int l = 0; l < 5; l++)
                sb.AppendFormat(Inv, "|{0}|{1}|{2}|{3}", F(i.Ask + l * i.Tick), F(i.Bid - l * i.Tick), 100 * (l + 1) + i.Volume % 100, 150 * (l + 1) + i.Volume % 100);
            return sb.Append("|").Append(F(i.Last)).ToString();
        }

        // ---- orders

        /// <returns>the new order, or null with the reason</returns>
        public Order Place(string hash, string action, string qty, string priceType, string price, out string error)
        {
            lock (this)
            {
                Instrument inst = Find(hash ?? "");
                int q;
                double limit = 0;
                error = null;
                if (null == inst)
                    error = "unknown item " + hash;
                else if (action != "BUY" && action != "SELL")
                    error = "unknown action " + action;
                else if (!int.TryParse(qty, out q) || q <= 0)
                    error = "bad quantity " + qty;
                else if (priceType == "LIM" && (!double.TryParse(price, NumberStyles.Float, Inv, out limit) || limit <= 0))
                    error = "bad price " + price;
                else if (priceType != "LIM" && priceType != "MEG")
                    error = "unknown price type " + priceType;
                else
                {
                    Order o = new Order { Id = ++m_next_id, Account = Accounts[0], Inst = inst, Buy = action == "BUY", Qty = q,
                        Limit = limit, Time = Server.CetNow().ToString("yyyyMMddHHmmss", Inv), State = "IMMESSO" };
                    Orders.Add(o.Id, o);
                    PublishOrder(o);
                    if (priceType == "MEG" || (o.Buy ? inst.Ask <= limit : inst.Bid >= limit))
                        Fill(o, o.Buy ? inst.Ask : inst.Bid);
                    return o;
                }
                return null;
            }
        }

        public bool Cancel(int id, string time, out string error)
        {
            lock (this)
            {
                Order o;
                error = null;
                if (!Orders.TryGetValue(id, out o) || (time != null && time != o.Time))
                    error = "order " + id + " not found";
                else if (o.State != "IMMESSO" && o.State != "P_ESEGUITO")
                    error = "order " + id + " is " + o.State;
                else
                {
                    o.State = "CANCELLATO";
                    PublishOrder(o);
                    return true;
                }
                return false;
            }
        }

        void Fill(Order o, double price)
        {
            int q = o.Qty - o.Filled;
            o.Filled = o.Qty;
            o.State = "ESEGUITO";
            PublishOrder(o);

            string key = o.Account + "|" + o.Inst.Hash;
            Position p;
            if (!Positions.TryGetValue(key, out p))
                Positions[key] = p = new Position();
            int signed = o.Buy ? q : -q;
            if (p.Qty == 0 || Math.Sign(p.Qty) == Math.Sign(signed))
                p.AvgPrice = (p.AvgPrice * Math.Abs(p.Qty) + price * q) / (Math.Abs(p.Qty) + q);
            else
            {
                int closed = Math.Min(Math.Abs(p.Qty), q);
                Realized[o.Account] = RealizedOf(o.Account) + closed * (price - p.AvgPrice) * Math.Sign(p.Qty);
                if (Math.Abs(signed) > Math.Abs(p.Qty))
                    p.AvgPrice = price;
            }
            p.Qty += signed;
            if (p.Qty == 0)
                Positions.Remove(key);
            Publish("portfolio", o.Account, PositionLine(o.Account, o.Inst, p));
            Publish("balance", o.Account, BalanceLine(o.Account));
        }

        double RealizedOf(string account)
        {
            double r;
            return Realized.TryGetValue(account, out r) ? r : 0;
        }

        void PublishOrder(Order o)
        {
            Publish("orders", o.Account, OrderLine(o));
        }

        public string OrderLine(Order o)
        {
            string[] f = new string[24];
            f[0] = o.Account; f[3] = o.Id.ToString(); f[5] = o.Inst.Market; f[6] = o.Inst.Isin; f[7] = o.Inst.Code;
            f[8] = o.Inst.Name; f[10] = o.Time; f[11] = o.Buy ? "BUY" : "SELL"; f[12] = o.Qty.ToString(); f[14] = o.Filled.ToString();
            f[17] = o.Limit > 0 ? F(o.Limit) : ""; f[18] = ""; f[23] = o.State;
            return string.Join("|", f.Select(s => s ?? ""));
        }

        public string PositionLine(string account, Instrument i, Position p)
        {
            string[] f = new string[14];
            f[0] = account; f[2] = p.Qty == 0 ? "DELETE" : "UPDATE"; f[3] = i.Market; f[4] = i.Isin; f[5] = i.Code;
            f[6] = p.Qty.ToString(); f[8] = "EUR"; f[9] = F(p.AvgPrice); f[13] = i.Name;
            return string.Join("|", f.Select(s => s ?? ""));
        }

        public string BalanceLine(string account)
        {
            return account + "|" + F(OpeningBalance) + "|" + F(RealizedOf(account)) + "|EUR";
        }

        /// <summary>what a new subscriber of this kind gets first</summary>
        public List<string> Snapshot(string kind, string account)
        {
            lock (this)
            {
                if (kind == "balance")
                    return new List<string> { BalanceLine(account) };
                if (kind == "orders")
                    return Orders.Values.Where(o => o.Account == account).Select(OrderLine).ToList();
                return Positions.Where(p => p.Key.StartsWith(account + "|"))
                    .Select(p => PositionLine(account, Find(p.Key.Substring(account.Length + 1)), p.Value)).ToList();
            }
        }

        // ---- history, from the requested day to now (CET)

        public List<string> History(Instrument i, string frequency, DateTime fromCet)
        {
            List<string> lines = new List<string>();
            DateTime now = Server.CetNow();
            if (frequency == "TBT")
            {
                for (DateTime t = fromCet; t <= now; t = t.AddSeconds(15))
                    lines.Add("element=" + t.ToString("yyyyMMddHHmmss", Inv) + "|" + F(PriceAt(i, t)) + "|" + Volume(t, 100));
                return lines;
            }
            // 017 sends its other frames by their names: eR_SECOND<n> (seconds), Custom_Day<n> (days, the running one up to now)
            bool custom = frequency.StartsWith("Custom_Day"), daily = frequency == "1D" || custom;
            int n;
            TimeSpan step = frequency == "1D" ? TimeSpan.FromDays(1)
                : frequency.EndsWith("M") && int.TryParse(frequency.TrimEnd('M'), out n) && n > 0 ? TimeSpan.FromMinutes(n)
                : frequency.StartsWith("eR_SECOND") && int.TryParse(frequency.Substring(9), out n) && n > 0 ? TimeSpan.FromSeconds(n)
                : custom && int.TryParse(frequency.Substring(10), out n) && n > 0 ? TimeSpan.FromDays(n) : TimeSpan.Zero;
            if (step == TimeSpan.Zero)
                return null;
            for (DateTime t = fromCet; (custom ? t : t + step) <= now; t += step)
            {
                TimeSpan span = custom && t + step > now ? now - t + TimeSpan.FromSeconds(1) : step;
                double o = PriceAt(i, t), c = PriceAt(i, t + span - TimeSpan.FromSeconds(1)), m = PriceAt(i, t + TimeSpan.FromTicks(span.Ticks / 2));
                double h = Math.Max(Math.Max(o, c), m) + i.Tick, l = Math.Min(Math.Min(o, c), m) - i.Tick;
                lines.Add("element=" + t.ToString(daily ? "yyyyMMdd" : "yyyyMMddHHmmss", Inv) + "|" + F(o) + "|" + F(h) + "|" + F(l) + "|" + F(c)
                    + "|" + Volume(t, daily ? 100000 : 1000));
            }
            return lines;
        }

        static long Volume(DateTime t, int unit)
        {
            return unit * (1 + (t.Ticks / TimeSpan.TicksPerSecond) % 7);
        }

        static string F(double v)
        {
            return v.ToString("0.####", Inv);
        }
    }
}
