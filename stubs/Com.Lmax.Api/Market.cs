// Stand-in for the LMAX exchange behind the Com.Lmax.Api session: one in-process market per URL
// (no traffic leaves the process). Prices follow a smooth function of time, so real time and the
// generated history agree; every 200 ms subscribed order books get a new event with 1-5 levels a
// side; market orders fill at the touch, limit and stop orders work until the price crosses;
// positions, cash and P/L follow the fills; history requests are answered with file:// gzip CSV
// files generated from the request. Users come from LMAX_STUB_USERS ("user:password;...") or,
// when that is not set, the one user "demo" with password "demo".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Com.Lmax.Api.Account;
using Com.Lmax.Api.MarketData;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.OrderBook;
using Com.Lmax.Api.Position;
using Com.Lmax.Api.Reject;
using ApiOrder = Com.Lmax.Api.Order.Order;

namespace Com.Lmax.Api
{
    internal sealed class Market
    {
        internal sealed class Holding
        {
            public decimal Quantity, Cost, CumulativeCost;
        }

        internal sealed class UserAccount
        {
            public long Id;
            public string Username, Password, Currency = "USD";
            public decimal Balance = 100000m;
            public readonly Dictionary<long, Holding> Holdings = new Dictionary<long, Holding>();
            public readonly List<ApiOrder> Working = new List<ApiOrder>();
        }

        private sealed class Spec
        {
            public Instrument Instrument;
            public double Base;
            public int SpreadTicks;
            public decimal Increment { get { return Instrument.OrderBook.PriceIncrement; } }
            public decimal Unit { get { return Instrument.Contract.UnitPrice; } }
        }

        private const decimal MarginRate = 0.01m;
        private const int PageSize = 3;
        private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly Dictionary<string, Market> s_markets = new Dictionary<string, Market>();

        private readonly List<Spec> m_specs = new List<Spec>();
        private readonly Dictionary<string, UserAccount> m_users = new Dictionary<string, UserAccount>();
        private readonly List<Session> m_sessions = new List<Session>();
        private readonly Timer m_timer;
        private long m_next_id = 1000;

        public static Market For(string url)
        {
            lock (s_markets)
            {
                Market m;
                if (!s_markets.TryGetValue(url ?? "", out m))
                    s_markets.Add(url ?? "", m = new Market());
                return m;
            }
        }

        private Market()
        {
            var weekdays = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday };
            var fx = new CalendarInfo(null, new TimeSpan(17, 5, 0), new TimeSpan(17, 0, 0), weekdays, "America/New_York");
            Add(4001, "EUR/USD", "EURUSD", "CURRENCY", 10000m, 10000m, "USD", 0.00001m, fx, 1.1, 2);
            Add(4002, "GBP/USD", "GBPUSD", "CURRENCY", 10000m, 10000m, "USD", 0.00001m, fx, 1.3, 3);
            Add(4003, "AUD/USD", "AUDUSD", "CURRENCY", 10000m, 10000m, "USD", 0.00001m, fx, 0.7, 3);
            Add(100093, "UK 100", "UK100", "INDEX", 1m, 1m, "GBP", 0.1m,
                new CalendarInfo(null, new TimeSpan(8, 0, 0), new TimeSpan(16, 30, 0), weekdays, "Europe/London"), 7500, 10);
            Add(100800, "US Crude (Spot)", "CLSP", "COMMODITY", 10m, 10m, "USD", 0.01m,
                new CalendarInfo(null, new TimeSpan(18, 0, 0), new TimeSpan(17, 0, 0), weekdays, "America/New_York"), 70, 3);

            string users = Environment.GetEnvironmentVariable("LMAX_STUB_USERS");
            if (string.IsNullOrEmpty(users))
                users = "demo:demo";
            foreach (var pair in users.Split(';').Where(p => p.Contains(":")))
            {
                var up = pair.Split(new[] { ':' }, 2);
                m_users[up[0]] = new UserAccount { Id = 1000001 + m_users.Count, Username = up[0], Password = up[1] };
            }
            m_timer = new Timer(_ => OnTimer(), null, 200, 200);
        }

        private void Add(long id, string name, string symbol, string asset, decimal size, decimal unit, string currency, decimal increment, CalendarInfo calendar, double basePrice, int spread)
        {
            m_specs.Add(new Spec
            {
                Instrument = new Instrument(id, name, new UnderlyingInfo(symbol, asset), new ContractInfo(size, unit, currency), new OrderBookInfo(increment), calendar),
                Base = basePrice,
                SpreadTicks = spread,
            });
        }

        public UserAccount Authenticate(string user, string password)
        {
            lock (this)
            {
                UserAccount a;
                return null != user && m_users.TryGetValue(user, out a) && a.Password == password ? a : null;
            }
        }

        public void Attach(Session s) { lock (this) m_sessions.Add(s); }
        public void Detach(Session s) { lock (this) m_sessions.Remove(s); }

        private string NextId() { return Interlocked.Increment(ref m_next_id).ToString(CultureInfo.InvariantCulture); }

        #region prices

        public static long NowMs { get { return (long)(DateTime.UtcNow - s_epoch).TotalMilliseconds; } }

        private static double Mid(Spec s, long ms)
        {
            double t = ms / 1000.0, id = s.Instrument.Id % 97;
            return s.Base * (1 + 0.002 * Math.Sin(2 * Math.PI * t / 3600 + id) + 0.0006 * Math.Sin(2 * Math.PI * t / 97 + 2 * id)
                + 0.0002 * Math.Sin(2 * Math.PI * t / 7.3 + 3 * id));
        }

        private static decimal Bid(Spec s, long ms)
        {
            return Math.Round((decimal)Mid(s, ms) / s.Increment - s.SpreadTicks / 2) * s.Increment;
        }

        private static decimal Ask(Spec s, long ms) { return Bid(s, ms) + s.SpreadTicks * s.Increment; }

        private Spec Find(long instrumentId) { return m_specs.FirstOrDefault(s => s.Instrument.Id == instrumentId); }

        private OrderBookEvent Book(Spec s, long ms)
        {
            decimal bid = Bid(s, ms), ask = Ask(s, ms), last = Math.Round((bid + ask) / 2 / s.Increment) * s.Increment;
            int levels = 1 + (int)((ms / 1000 + s.Instrument.Id) % 5);
            long day = ms - ms % 86400000L;
            decimal hi = last, lo = last;
            for (long t = day; t < ms; t += 60000)
            {
                decimal p = Bid(s, t);
                hi = Math.Max(hi, p);
                lo = Math.Min(lo, p);
            }
            return new OrderBookEvent
            {
                InstrumentId = s.Instrument.Id,
                Timestamp = ms,
                BidPrices = Enumerable.Range(0, levels).Select(i => new PricePoint(5 * (i + 1) + (ms / 200 + 7 * i) % 11, bid - i * s.Increment)).ToList(),
                AskPrices = Enumerable.Range(0, levels).Select(i => new PricePoint(5 * (i + 1) + (ms / 300 + 5 * i) % 13, ask + i * s.Increment)).ToList(),
                HasLastTradedPrice = true,
                LastTradedPrice = last,
                HasMarketClosePrice = true,
                MktClosePrice = Bid(s, day - 1000),
                HasDailyHighestTradedPrice = true,
                DailyHighestTradedPrice = hi,
                HasDailyLowestTradedPrice = true,
                DailyLowestTradedPrice = lo,
            };
        }

        private void OnTimer()
        {
            long ms = NowMs;
            Session[] sessions;
            lock (this)
            {
                sessions = m_sessions.ToArray();
                foreach (var account in m_users.Values)
                    foreach (var o in account.Working.ToArray())
                        Match(account, o, ms);
            }
            foreach (var s in sessions)
                foreach (long id in s.Books)
                {
                    var spec = Find(id);
                    if (null != spec)
                        s.Raise(Book(spec, ms));
                }
        }

        #endregion

        #region instruments and history

        public List<Instrument> Search(string query, long offset, out bool hasMore)
        {
            var found = m_specs.Select(s => s.Instrument)
                .Where(i => string.IsNullOrEmpty(query) || i.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0
                    || i.Underlying.Symbol.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(i => i.Id > offset).OrderBy(i => i.Id).ToList();
            hasMore = found.Count > PageSize;
            return found.Take(PageSize).ToList();
        }

        public bool Exists(long instrumentId) { return null != Find(instrumentId); }

        /// <summary>Writes the history the request asks for into a gzip CSV file and returns its file:// uri.</summary>
        public Uri History(IHistoricMarketDataRequest request)
        {
            Spec s = Find(request.InstrumentId);
            string dir = Path.Combine(Path.GetTempPath(), "lmax-stub");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, string.Format("{0}-{1}.csv.gz", request.InstrumentId, Guid.NewGuid().ToString("N")));
            long from = (long)(request.From - s_epoch).TotalMilliseconds, to = (long)(request.To - s_epoch).TotalMilliseconds;
            var ci = CultureInfo.InvariantCulture;
            using (var gz = new GZipStream(File.Create(file), CompressionMode.Compress))
            using (var w = new StreamWriter(gz))
            {
                var agg = request as AggregateHistoricMarketDataRequest;
                if (null == agg)
                {
                    for (long t = from - from % 5000; t <= to; t += 5000)
                        if (Open(t))
                            w.WriteLine("{0},{1},{2},{3},{4}", t, Bid(s, t).ToString(ci), 10 + t / 5000 % 40, Ask(s, t).ToString(ci), 10 + t / 7000 % 40);
                }
                else
                {
                    bool ask = null != agg.Options && agg.Options.Contains(Option.Ask);
                    long step = Resolution.One_Second == agg.Resolution ? 1000 : Resolution.One_Minute == agg.Resolution ? 60000 : 86400000;
                    long sample = Math.Max(1000, step / 12);
                    for (long t0 = from - from % step; t0 <= to; t0 += step)
                    {
                        if (!Open(t0))
                            continue;
                        decimal open = ask ? Ask(s, t0) : Bid(s, t0), high = open, low = open, prev = open;
                        int up = 0, down = 0, unch = 0;
                        for (long t = t0 + sample; t < t0 + step; t += sample)
                        {
                            decimal p = ask ? Ask(s, t) : Bid(s, t);
                            high = Math.Max(high, p);
                            low = Math.Min(low, p);
                            if (p > prev) ++up; else if (p < prev) ++down; else ++unch;
                            prev = p;
                        }
                        w.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}", t0, open.ToString(ci), high.ToString(ci), low.ToString(ci), prev.ToString(ci),
                            10 * up, 10 * down, 10 * unch, up, down, unch);
                    }
                }
            }
            return new Uri(file);
        }

        private static bool Open(long ms)
        {
            DayOfWeek d = s_epoch.AddMilliseconds(ms).DayOfWeek;
            return DayOfWeek.Saturday != d && DayOfWeek.Sunday != d;
        }

        #endregion

        #region trading

        /// <summary>Checks and books a new order; null when it is accepted, else the reject reason.</summary>
        public string Place(Session session, ApiOrder o)
        {
            lock (this)
            {
                Spec s = Find(o.InstrumentId);
                if (null == s)
                    return "INSTRUMENT_NOT_FOUND";
                if (0 == o.Quantity || o.Quantity != Math.Round(o.Quantity))
                    return "INVALID_QUANTITY";
                decimal? price = o.LimitPrice ?? o.StopPrice;
                if (price.HasValue && (0 >= price.Value || 0 != price.Value % s.Increment))
                    return "INVALID_PRICE";
                bool market = OrderType.Market == o.OrderType || OrderType.MarketClose == o.OrderType;
                if (market && TimeInForce.ImmediateOrCancel != o.TimeInForce && TimeInForce.FillOrKill != o.TimeInForce)
                    return "INVALID_TIME_IN_FORCE";
                UserAccount a = session.Account;
                long ms = NowMs;
                decimal required = Math.Abs(o.Quantity) * s.Unit * Bid(s, ms) * MarginRate;
                if (required > Funds(a, ms))
                    return "INSUFFICIENT_FUNDS";

                o.OrderId = NextId();
                o.AccountId = a.Id;
                a.Working.Add(o);
                if (!market)
                    Notify(a, x => x.Raise(o.Copy()));
                if (!Match(a, o, ms) && (market || TimeInForce.ImmediateOrCancel == o.TimeInForce || TimeInForce.FillOrKill == o.TimeInForce))
                    Cancel(a, o);
                return null;
            }
        }

        public string Cancel(Session session, string originalInstructionId, long instrumentId)
        {
            lock (this)
            {
                var o = session.Account.Working.FirstOrDefault(x => x.InstructionId == originalInstructionId && x.InstrumentId == instrumentId);
                if (null == o)
                    return "UNKNOWN_ORDER";
                Cancel(session.Account, o);
                return null;
            }
        }

        public string AmendStops(Session session, AmendStopLossProfitRequest r)
        {
            lock (this)
            {
                var o = session.Account.Working.FirstOrDefault(x => x.InstructionId == r.OriginalInstructionId && x.InstrumentId == r.InstrumentId);
                if (null == o)
                    return "UNKNOWN_ORDER";
                o.StopLossOffset = r.StopLossOffset;
                o.StopProfitOffset = r.StopProfitOffset;
                Notify(session.Account, x => x.Raise(o.Copy()));
                return null;
            }
        }

        private void Cancel(UserAccount a, ApiOrder o)
        {
            a.Working.Remove(o);
            o.CancelledQuantity = o.Quantity - o.FilledQuantity;
            var e = new Execution(Interlocked.Increment(ref m_next_id), 0, 0, o.CancelledQuantity, o.Copy());
            Notify(a, x => x.Raise(e));
        }

        /// <summary>Fills the order when the market touches it: market at once, limit at or better, stop once crossed.</summary>
        private bool Match(UserAccount a, ApiOrder o, long ms)
        {
            Spec s = Find(o.InstrumentId);
            bool buy = 0 < o.Quantity;
            decimal price = buy ? Ask(s, ms) : Bid(s, ms);
            bool hit;
            switch (o.OrderType)
            {
                case OrderType.Limit:
                case OrderType.LimitClose:
                    hit = buy ? price <= o.LimitPrice.Value : price >= o.LimitPrice.Value;
                    break;
                case OrderType.Stop:
                case OrderType.StopClose:
                    hit = buy ? price >= o.StopPrice.Value : price <= o.StopPrice.Value;
                    break;
                default:
                    hit = true;
                    break;
            }
            if (!hit)
                return false;

            decimal q = o.Quantity - o.FilledQuantity;
            o.FilledQuantity = o.Quantity;
            a.Working.Remove(o);
            Holding h;
            if (!a.Holdings.TryGetValue(o.InstrumentId, out h))
                a.Holdings.Add(o.InstrumentId, h = new Holding());
            decimal value = price * s.Unit;
            if (0 != h.Quantity && Math.Sign(h.Quantity) != Math.Sign(q))
            {
                decimal avg = h.Cost / h.Quantity;
                decimal closing = Math.Min(Math.Abs(q), Math.Abs(h.Quantity)) * Math.Sign(h.Quantity);
                a.Balance += closing * (value - avg);
                h.Cost -= closing * avg;
                h.Quantity -= closing;
                q += closing;
            }
            h.Cost += q * value;
            h.Quantity += q;
            h.CumulativeCost += Math.Abs(o.Quantity) * value;

            var e = new Execution(Interlocked.Increment(ref m_next_id), price, o.Quantity, 0, o.Copy());
            var p = new PositionEvent(a.Id, o.InstrumentId, h.Quantity, h.Cost, h.CumulativeCost);
            var st = State(a, ms);
            Notify(a, x => { x.Raise(e); x.Raise(p); x.Raise(st); });
            return true;
        }

        private decimal Unrealised(UserAccount a, long ms)
        {
            decimal sum = 0;
            foreach (var pair in a.Holdings.Where(x => 0 != x.Value.Quantity))
            {
                Spec s = Find(pair.Key);
                decimal mark = 0 < pair.Value.Quantity ? Bid(s, ms) : Ask(s, ms);
                sum += pair.Value.Quantity * mark * s.Unit - pair.Value.Cost;
            }
            return sum;
        }

        private decimal Margin(UserAccount a, long ms)
        {
            return a.Holdings.Where(x => 0 != x.Value.Quantity).Sum(x => Math.Abs(x.Value.Quantity) * Bid(Find(x.Key), ms) * Find(x.Key).Unit * MarginRate);
        }

        private decimal Funds(UserAccount a, long ms) { return a.Balance + Unrealised(a, ms) - Margin(a, ms); }

        public AccountStateEvent State(UserAccount a, long ms)
        {
            lock (this)
            {
                decimal funds = Funds(a, ms);
                return new AccountStateEvent(a.Id, a.Balance, funds, Math.Min(a.Balance, funds), Unrealised(a, ms), Margin(a, ms));
            }
        }

        public List<PositionEvent> Positions(UserAccount a)
        {
            lock (this)
                return a.Holdings.Where(x => 0 != x.Value.Quantity)
                    .Select(x => new PositionEvent(a.Id, x.Key, x.Value.Quantity, x.Value.Cost, x.Value.CumulativeCost)).ToList();
        }

        public List<ApiOrder> WorkingOrders(UserAccount a)
        {
            lock (this)
                return a.Working.Select(o => o.Copy()).ToList();
        }

        private void Notify(UserAccount a, Action<Session> action)
        {
            foreach (var s in m_sessions.Where(x => x.Account == a))
                action(s);
        }

        #endregion
    }
}
