// Stands in for the OEC trading servers behind OEC.API: one in-process market and broker shared by every OECClient.
// Contract groups with futures (the next two quarterly months), forex pairs, stocks and an index; prices that move
// every step, with trades and five levels of depth; history generated for the requested range from a price path
// that the live prices continue; one account per user with a cash balance; orders that go Sent, Accepted, Working,
// fill against the moving prices (market at once, limit when crossed, stop and stop-limit when triggered), modify,
// cancel, and OCO groups whose other legs are cancelled when one fills; positions and P/L follow the fills.
using System;
using System.Collections.Generic;
using System.Linq;
using OEC.Data;

namespace OEC.API
{
    internal sealed class Market
    {
        internal const int StepMilliseconds = 250;
        const double StartingCash = 100000, CommissionPerContract = 2.5;
        internal static readonly Market Instance = new Market();
        internal readonly object Sync = new object();
        internal readonly ContractGroupList Groups = new ContractGroupList();
        readonly List<Contract> contracts = new List<Contract>();
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly List<OECClient> clients = new List<OECClient>();
        readonly Random random = new Random();
        readonly Currency usd = new Currency { Name = "USD" };
        int lastOrderId, lastSubscriptionId;
        DateTime lastStep;

        internal class Trade
        {
            public DateTime Time;
            public double Price;
            public int Volume;
        }

        Market()
        {
            DateTime now = DateTime.UtcNow;
            ContractGroup g = AddGroup("Indices");
            AddFutures(g, "ES", "E-mini S&P 500", 0.25, 50, 4500, now);
            AddFutures(g, "NQ", "E-mini Nasdaq-100", 0.25, 20, 15800, now);
            g = AddGroup("Currencies");
            Add(AddBase(g, "EUR", "Euro", ContractKind.Forex), "EUR/USD", "Euro / US Dollar", "FOREX", 0.0001, 100000, 1.085, default(DateTime));
            Add(AddBase(g, "GBP", "British Pound", ContractKind.Forex), "GBP/USD", "British Pound / US Dollar", "FOREX", 0.0001, 100000, 1.27, default(DateTime));
            g = AddGroup("Equities");
            Add(AddBase(g, "AAPL", "Apple Inc.", ContractKind.Stock), "AAPL", "Apple Inc.", "NASDAQ", 0.01, 1, 190, default(DateTime));
            Add(AddBase(g, "MSFT", "Microsoft Corp.", ContractKind.Stock), "MSFT", "Microsoft Corp.", "NASDAQ", 0.01, 1, 370, default(DateTime));
            g = AddGroup("Indexes");
            Add(AddBase(g, "SPX", "S&P 500 Index", ContractKind.Index), "SPX", "S&P 500 Index", "CBOE", 0.01, 1, 4500, default(DateTime));
            foreach (Contract c in contracts)
                Quote(c, PathPrice(c, now), now, true);
        }

        ContractGroup AddGroup(string name)
        {
            ContractGroup g = new ContractGroup { Name = name };
            Groups.Add(g);
            return g;
        }

        BaseContract AddBase(ContractGroup g, string symbol, string name, ContractKind kind)
        {
            BaseContract bc = new BaseContract { Symbol = symbol, Name = name, ContractKind = kind };
            g.BaseContracts.Add(bc);
            return bc;
        }

        void AddFutures(ContractGroup g, string symbol, string name, double tick, double size, double price, DateTime now)
        {
            BaseContract bc = AddBase(g, symbol, name, ContractKind.Future);
            int month = (now.Month + 2) / 3 * 3, year = now.Year;
            for (int n = 0; n < 2; )
            {
                DateTime first = new DateTime(year, month, 1);
                DateTime expiry = first.AddDays((12 - (int)first.DayOfWeek) % 7 + 14);
                if (expiry > now.Date)
                {
                    string key = symbol + "FGHJKMNQUVXZ"[month - 1] + year % 10;
                    Add(bc, key, name + " " + expiry.ToString("MMM yyyy", System.Globalization.CultureInfo.InvariantCulture), "CME", tick, size, price, expiry);
                    n++;
                }
                month += 3;
                if (month > 12) { month -= 12; year++; }
            }
        }

        void Add(BaseContract bc, string key, string name, string exchange, double tick, double size, double price, DateTime expiry)
        {
            string t = tick.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Contract c = new Contract
            {
                Key = key, Name = name, BaseContract = bc, Exchange = new Exchange { Name = exchange }, Currency = usd,
                TickSize = tick, ContractSize = size, BasePrice = price, ExpirationDate = expiry,
                PriceFormat = t.Contains(".") ? t.Length - t.IndexOf('.') - 1 : 0,
            };
            bc.Contracts[key] = c;
            contracts.Add(c);
        }

        internal Account Login(string user, string password)
        {
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password)) return null;
            lock (Sync)
            {
                Account a;
                if (!accounts.TryGetValue(user, out a))
                    accounts[user] = a = new Account("A-" + user, StartingCash, usd);
                return a;
            }
        }

        internal void Attach(OECClient client) { lock (Sync) clients.Add(client); }

        internal void Detach(OECClient client) { lock (Sync) clients.Remove(client); }

        internal Subscription NewSubscription(Contract c, SubscriptionType type, DateTime start, DateTime end, TimeSpan interval, bool updatable)
        {
            lock (Sync)
                return new Subscription { ID = ++lastSubscriptionId, Contract = c, Type = type, Start = start, End = end, Interval = interval, Updatable = updatable };
        }

        internal ContractList Lookup(SymbolLookupCriteria criteria)
        {
            ContractList found = new ContractList();
            string text = (criteria.SearchText ?? "").ToUpperInvariant();
            foreach (Contract c in contracts)
            {
                if (criteria.DesiredResultCount > 0 && found.Count >= criteria.DesiredResultCount) break;
                if (criteria.ContractKinds.Has(c.BaseContract.ContractKind)
                    && (c.Key.StartsWith(text, StringComparison.Ordinal) || c.BaseSymbol == text))
                    found[c.Key] = c;
            }
            return found;
        }

        // The price path that history is drawn from and the live prices start on: slow and fast waves, and noise.
        static double Noise(string key, long i)
        {
            ulong h = 14695981039346656037UL;
            foreach (char ch in key) h = (h ^ ch) * 1099511628211UL;
            h ^= (ulong)i * 0x9E3779B97F4A7C15UL;
            h = (h ^ (h >> 30)) * 0xBF58476D1CE4E5B9UL;
            h = (h ^ (h >> 27)) * 0x94D049BB133111EBUL;
            h ^= h >> 31;
            return (h >> 11) * (2.0 / (1UL << 53)) - 1;
        }

        static double PathPrice(Contract c, DateTime t)
        {
            double m = t.Ticks / (double)TimeSpan.TicksPerMinute;
            return c.Round(c.BasePrice * (1 + 0.03 * Math.Sin(m / 9000) + 0.006 * Math.Sin(m / 240 + 1) + 0.002 * Noise(c.Key, (long)m)));
        }

        internal Ticks HistoryTicks(Contract c, DateTime start, DateTime end)
        {
            List<DateTime> times = new List<DateTime>();
            List<double> prices = new List<double>();
            List<int> volumes = new List<int>();
            for (DateTime t = start; t <= end; t = t.AddSeconds(15))
            {
                double n = Noise(c.Key + "t", t.Ticks);
                times.Add(t);
                prices.Add(c.Round(PathPrice(c, t) + c.TickSize * Math.Round(n * 2)));
                volumes.Add(1 + (int)(Math.Abs(n) * 10));
            }
            return new Ticks { Timestamps = times.ToArray(), Prices = prices.ToArray(), Volumes = volumes.ToArray() };
        }

        internal Bar[] HistoryBars(Contract c, DateTime start, DateTime end, TimeSpan interval)
        {
            List<Bar> bars = new List<Bar>();
            bool daily = interval >= TimeSpan.FromDays(1);
            DateTime t = daily ? start.Date : new DateTime(start.Ticks - start.Ticks % interval.Ticks, start.Kind);
            for (; daily ? t <= end.Date : t < end; t += interval)
            {
                if (daily && (t.DayOfWeek == DayOfWeek.Saturday || t.DayOfWeek == DayOfWeek.Sunday)) continue;
                double open = PathPrice(c, t), close = PathPrice(c, t + interval), n = Noise(c.Key + "b", t.Ticks);
                int spread = daily ? 20 : 3;
                bars.Add(new Bar
                {
                    Timestamp = t, Open = open, Close = close,
                    High = c.Round(Math.Max(open, close) + c.TickSize * Math.Round(Math.Abs(n) * spread)),
                    Low = c.Round(Math.Min(open, close) - c.TickSize * Math.Round((1 - Math.Abs(n)) * spread)),
                    Volume = (daily ? 100000 : 100) + (long)(Math.Abs(n) * (daily ? 900000 : 900)),
                });
            }
            return bars.ToArray();
        }

        void Quote(Contract c, double mid, DateTime now, bool first)
        {
            Price p = c.CurrentPrice;
            double bid = c.Round(mid), ask = c.Round(bid + c.TickSize);
            p.BidPrice = bid;
            p.AskPrice = ask;
            p.BidVol = 1 + random.Next(50);
            p.AskVol = 1 + random.Next(50);
            if (first)
            {
                p.LastPrice = p.OpenPrice = p.HighPrice = p.LowPrice = bid;
                p.LastDateTime = now;
                p.OpenInterest = c.BaseContract.ContractKind == ContractKind.Future ? 100000 + random.Next(100000) : 0;
            }
            DOM d = c.DOM;
            d.AskLevels = Enumerable.Range(0, 5).Select(i => c.Round(ask + i * c.TickSize)).ToArray();
            d.BidLevels = Enumerable.Range(0, 5).Select(i => c.Round(bid - i * c.TickSize)).ToArray();
            d.AskSizes = Enumerable.Range(0, 5).Select(i => i == 0 ? p.AskVol : 1 + random.Next(100)).ToArray();
            d.BidSizes = Enumerable.Range(0, 5).Select(i => i == 0 ? p.BidVol : 1 + random.Next(100)).ToArray();
            d.AskExchanges = d.BidExchanges = Enumerable.Repeat(c.Exchange.Name, 5).ToArray();
            d.LastUpdate = now;
        }

        /// <summary>One move of the market: new quotes, trades, then the working orders against them.</summary>
        internal void Step()
        {
            lock (Sync)
            {
                DateTime now = DateTime.UtcNow;
                if ((now - lastStep).TotalMilliseconds < StepMilliseconds * 0.8) return;
                lastStep = now;
                foreach (Contract c in contracts)
                {
                    Price p = c.CurrentPrice;
                    Quote(c, p.BidPrice + c.TickSize * (random.Next(3) - 1), now, false);
                    Trade trade = null;
                    if (random.Next(3) > 0)
                    {
                        trade = new Trade { Time = now, Price = random.Next(2) == 0 ? p.BidPrice : p.AskPrice, Volume = 1 + random.Next(10) };
                        p.LastPrice = trade.Price;
                        p.LastVol = trade.Volume;
                        p.LastDateTime = now;
                        p.TotalVol += trade.Volume;
                        p.HighPrice = Math.Max(p.HighPrice, trade.Price);
                        p.LowPrice = Math.Min(p.LowPrice, trade.Price);
                        p.Change = c.Round(p.LastPrice - p.OpenPrice);
                        p.ChangePercent = p.Change * 100 / p.OpenPrice;
                    }
                    foreach (OECClient client in clients)
                        client.OnMarket(c, trade);
                }
                foreach (Account a in accounts.Values)
                    foreach (Order o in a.OrderBook.Values.ToList())
                        if (!o.IsFinalState) Work(o, now);
            }
        }

        internal Order Send(OrderDraft d, List<Order> ocoGroup)
        {
            OrderParts invalid = d.GetInvalidParts();
            if (invalid != OrderParts.Undefined) throw new ArgumentException("Invalid order: " + invalid);
            lock (Sync)
            {
                Order o = new Order
                {
                    ID = ++lastOrderId, TicketNumber = lastOrderId, Account = d.Account, Contract = d.Contract, Side = d.Side,
                    Type = d.Type, Flags = d.Flags, Quantity = d.Quantity, Price = d.Price, Price2 = d.Price2, Comments = d.Comments,
                    OcoGroup = ocoGroup,
                };
                if (ocoGroup != null) ocoGroup.Add(o);
                d.Account.OrderBook[o.ID] = o;
                Log.Write("Send " + o);
                SetState(o, OrderState.Sent, "");
                return o;
            }
        }

        internal void Request(Order o, CommandType type, ModifyOrderDraft draft)
        {
            lock (Sync)
            {
                Command cmd = new Command { Type = type, State = CommandState.Sending, Draft = draft, ResultComments = "" };
                if (o.IsFinalState)
                {
                    cmd.State = CommandState.Failed;
                    cmd.ResultComments = "Order is " + o.CurrentState;
                }
                else if (draft != null && draft.GetInvalidParts() != OrderParts.Undefined)
                {
                    cmd.State = CommandState.Failed;
                    cmd.ResultComments = "Invalid order: " + draft.GetInvalidParts();
                }
                else
                    o.Pending = cmd;
                Log.Write(type + " " + o + " " + cmd.State);
                ForAccount(o.Account, client => client.RaiseCommand(o, cmd));
            }
        }

        void ForAccount(Account a, Action<OECClient> action)
        {
            foreach (OECClient client in clients)
                if (client.Accounts.Contains(a)) action(client);
        }

        void SetState(Order o, OrderState state, string comments)
        {
            OrderState old = o.CurrentState;
            o.States.Add(new State { OrderState = state, Timestamp = DateTime.UtcNow, Comments = comments });
            ForAccount(o.Account, client => client.RaiseOrderState(o, old));
        }

        // One change of an order per step, and none while its events are on their way, so that each posted event
        // still finds the order in the state it tells of.
        void Work(Order o, DateTime now)
        {
            if (o.Undelivered > 0) return;
            Command cmd = o.Pending;
            if (cmd != null)
            {
                o.Pending = null;
                cmd.State = CommandState.Success;
                if (cmd.Type == CommandType.Cancel)
                    SetState(o, OrderState.Cancelled, "Cancelled");
                else
                {
                    o.Quantity = cmd.Draft.Quantity;
                    o.Type = cmd.Draft.Type;
                    o.Price = cmd.Draft.Price;
                    o.Price2 = cmd.Draft.Price2;
                    o.Triggered = false;
                    SetState(o, o.CurrentState, "Modified");
                }
                ForAccount(o.Account, client => client.RaiseCommand(o, cmd));
                return;
            }
            if (o.CurrentState == OrderState.Sent) { SetState(o, OrderState.Accepted, ""); return; }
            if (o.CurrentState == OrderState.Accepted) { SetState(o, OrderState.Working, ""); return; }
            Price p = o.Contract.CurrentPrice;
            bool buy = o.Side != OrderSide.Sell;
            double market = buy ? p.AskPrice : p.BidPrice;
            double limit = o.Price;
            if (o.Type == OrderType.Stop || o.Type == OrderType.StopLimit)
            {
                if (!o.Triggered && (buy ? market >= o.Price : market <= o.Price)) o.Triggered = true;
                if (!o.Triggered) return;
                limit = o.Price2;
            }
            if (o.Type == OrderType.Limit || o.Type == OrderType.StopLimit)
            {
                if (buy ? market > limit : market < limit) return;
                market = buy ? Math.Min(market, limit) : Math.Max(market, limit);
            }
            int qty = o.Quantity - o.Fills.TotalQuantity;
            Fill fill = new Fill { Active = true, Comments = "", Price = market, Quantity = qty, Timestamp = now, Commission = qty * CommissionPerContract };
            o.Fills.Add(fill);
            Position pos = Book(o.Account, o.Contract, buy ? qty : -qty, market, fill.Commission);
            Log.Write("Fill " + o + " " + qty + " @ " + market);
            ForAccount(o.Account, client => client.RaiseFill(o, fill, pos));
            SetState(o, OrderState.Filled, "");
            if (o.OcoGroup != null)
                foreach (Order other in o.OcoGroup)
                    if (other != o && !other.IsFinalState)
                    {
                        other.Pending = null;
                        SetState(other, OrderState.Cancelled, "OCO order " + o.ID + " filled");
                    }
        }

        Position Book(Account a, Contract c, int qty, double price, double commission)
        {
            Position pos = a.AvgPositions[c];
            if (pos == null)
                a.AvgPositions.Add(pos = new Position { Contract = c });
            int held = pos.Net.Volume;
            if (held == 0 || Math.Sign(held) == Math.Sign(qty))
                pos.Net.Price = (pos.Net.Price * Math.Abs(held) + price * Math.Abs(qty)) / (Math.Abs(held) + Math.Abs(qty));
            else
            {
                int closed = Math.Min(Math.Abs(held), Math.Abs(qty));
                a.Cash += (price - pos.Net.Price) * closed * Math.Sign(held) * c.ContractSize;
                if (Math.Abs(qty) > Math.Abs(held)) pos.Net.Price = price;
                else if (Math.Abs(qty) == Math.Abs(held)) pos.Net.Price = 0;
            }
            pos.Net.Volume = held + qty;
            a.Cash -= commission;
            return pos;
        }
    }
}
