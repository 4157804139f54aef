// Stand-in for the ddfplus vendor API: the real-time client. Setting Symbols to a list logs in (status Connected,
// or Aborted when the login fails) and starts a feed of quotes with moving prices for each symbol; setting it to ""
// stops the feed (status Disconnected). Market.Drop() is the server closing every connection (status Closed).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ddfplus
{
    public class Client
    {
        public delegate void NewQuoteEventHandler(object sender, NewQuoteEventArgs e);
        public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
        public event NewQuoteEventHandler NewQuote;
        public event ErrorEventHandler Error;

        public class NewQuoteEventArgs : EventArgs
        {
            public NewQuoteEventArgs(Quote quote) { Quote = quote; }
            public Quote Quote { get; private set; }
        }

        public class ErrorEventArgs : EventArgs
        {
            readonly string message;
            public ErrorEventArgs(string message) { this.message = message; }
            public override string ToString() { return message; }
        }

        public class NewBookQuoteEventArgs : EventArgs { }
        public class NewTimestampEventArgs : EventArgs { }

        public const int QuoteInterval = 500;
        readonly object sync = new object();
        string symbols = "";
        string[] list = new string[0];
        bool connected;
        int generation;
        Timer timer;

        public string Symbols
        {
            get { return symbols; }
            set
            {
                ddfplus.Net.Status? status = null;
                lock (sync)
                {
                    symbols = value ?? "";
                    list = symbols.Split(',').Select(s => s.Trim()).ToArray();
                    if (symbols.Length > 0 && !connected)
                    {
                        status = Connection.CanLogin() ? ddfplus.Net.Status.Connected : ddfplus.Net.Status.Aborted;
                        connected = status == ddfplus.Net.Status.Connected;
                    }
                    else if (symbols.Length == 0 && connected)
                    {
                        status = ddfplus.Net.Status.Disconnected;
                        connected = false;
                    }
                    if (status == ddfplus.Net.Status.Connected)
                        timer = new Timer(OnTimer, ++generation, QuoteInterval, Timeout.Infinite);
                }
                Market.Track(this, connected);
                if (status != null)
                    Connection.Raise(this, status.Value);
                if (!connected)
                    return;
                foreach (string s in list.Where(s => s.Length == 0 || s.Any(char.IsWhiteSpace)))
                {
                    ErrorEventHandler error = Error;
                    if (error != null)
                        error(this, new ErrorEventArgs("invalid symbol '" + s + "'"));
                }
            }
        }

        // the server closed the connection
        internal void Close()
        {
            lock (sync)
            {
                if (!connected)
                    return;
                connected = false;
            }
            Market.Track(this, false);
            Connection.Raise(this, ddfplus.Net.Status.Closed);
        }

        void OnTimer(object state)
        {
            string[] now;
            lock (sync)
            {
                if (!connected || (int)state != generation)
                    return;
                now = list;
            }
            foreach (string s in now.Where(s => s.Length > 0 && !s.Any(char.IsWhiteSpace)))
            {
                NewQuoteEventHandler handler = NewQuote;
                if (handler != null && connected)
                    handler(this, new NewQuoteEventArgs(Market.NextQuote(s)));
            }
            lock (sync)
            {
                if (connected && (int)state == generation)
                    timer.Change(QuoteInterval, Timeout.Infinite);
            }
        }
    }

    public class Quote
    {
        public string Symbol { get; internal set; }
        public Dictionary<string, Session> Sessions { get; internal set; }
        public char Element { get; internal set; }
        public char Exchange { get; internal set; }
        public float Ask { get; internal set; }
        public float Bid { get; internal set; }
        public UInt32 AskSize { get; internal set; }
        public UInt32 BidSize { get; internal set; }
        public DateTime Timestamp { get; internal set; }
    }

    public class Session
    {
        public float Last { get; internal set; }
        public float Open1 { get; internal set; }
        public float High { get; internal set; }
        public float Low { get; internal set; }
        public float Previous { get; internal set; }
        public UInt32 LastSize { get; internal set; }
        public UInt32 Volume { get; internal set; }
    }

    // The stand-in market: one price per symbol, moving by whole ticks with each trade.
    public static class Market
    {
        static readonly HashSet<Client> Clients = new HashSet<Client>();
        static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        static readonly Random random = new Random();

        public static void Drop()
        {
            Client[] all;
            lock (Clients)
                all = Clients.ToArray();
            foreach (Client c in all)
                c.Close();
        }

        internal static void Track(Client client, bool connected)
        {
            lock (Clients)
            {
                if (connected)
                    Clients.Add(client);
                else
                    Clients.Remove(client);
            }
        }

        // the one price path of a symbol, the same from run to run ("@" for the nearby contract follows the same path)
        public static float PriceAt(string symbol, DateTime t)
        {
            double d = (t - new DateTime(2000, 1, 1)).TotalDays;
            double p = BasePrice(symbol) * (1 + 0.08 * Math.Sin(d / 9) + 0.02 * Math.Sin(d * 24 / 5) + 0.003 * Math.Sin(d * 1440 / 7));
            return (float)Math.Round(p / TickSize(symbol)) * TickSize(symbol);
        }

        public static float BasePrice(string symbol)
        {
            int h = 17;
            foreach (char c in symbol.TrimStart('@'))
                h = unchecked(h * 31 + c);
            return 20 + (h & 0x7fffffff) % 400000 / 100f;
        }

        public static float TickSize(string symbol)
        {
            return BasePrice(symbol) > 1000 ? 0.25f : 0.01f;
        }

        internal static Quote NextQuote(string symbol)
        {
            float tick = TickSize(symbol);
            lock (sessions)
            {
                Session s;
                if (!sessions.TryGetValue(symbol, out s))
                {
                    float p = PriceAt(symbol, DateTime.Now);
                    sessions[symbol] = s = new Session { Last = p, Open1 = p, High = p, Low = p, Previous = p };
                }
                float last = (float)Math.Round((s.Last + random.Next(-2, 3) * tick) / tick) * tick;
                uint size = (uint)random.Next(1, 20);
                s = new Session { Last = last, Open1 = s.Open1, High = Math.Max(s.High, last), Low = Math.Min(s.Low, last),
                    Previous = s.Previous, LastSize = size, Volume = s.Volume + size };
                sessions[symbol] = s;
                return new Quote
                {
                    Symbol = symbol, Element = 'T', Exchange = 'A', Timestamp = DateTime.Now,
                    Bid = last - tick, Ask = last + tick, BidSize = (uint)random.Next(1, 50), AskSize = (uint)random.Next(1, 50),
                    Sessions = new Dictionary<string, Session> { { "combined", s } }
                };
            }
        }
    }
}
