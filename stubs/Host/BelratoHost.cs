// Host stand-in for 007_belrato: creates belrato.BELRATOClass with `new` (the host would create it through COM),
// prints every event it fires and drives it from typed commands. The ddfplus instruments web service is answered by
// the loopback stand-in in stubs/ddfInstruments, reached as the web proxy.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using belrato;

namespace Host
{
    class BelratoHost : PluginHost
    {
        BELRATOClass api;
        ddfInstruments.InstrumentsServer instruments;

        public override string Name { get { return "belrato"; } }

        public override void Start()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            instruments = new ddfInstruments.InstrumentsServer(port);
            instruments.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            Print("instruments service stand-in on 127.0.0.1:{0}", port);

            api = new BELRATOClass();
            api.OnConnectionReady += () => Print("OnConnectionReady");
            api.OnConnectionError += () => Print("OnConnectionError");
            api.OnConnectionLost += () => Print("OnConnectionLost");
            api.OnDisconnected += () => Print("OnDisconnected");
            api.OnError += s => Print("OnError {0}", s);
            api.OnPriceChanged += data =>
            {
                foreach (BCRTData d in data.Where(d => d.m_Symbol != null))
                    Print("OnPriceChanged {0} last={1} x{2} bid={3} x{4} ask={5} x{6} open={7} high={8} low={9} prev={10} vol={11} at {12:HH:mm:ss.fff} exch={13} el={14}",
                        d.m_Symbol, d.m_Last, d.m_LastVol, d.m_Bid, d.m_BidVol, d.m_Ask, d.m_AskVol, d.m_Open, d.m_High, d.m_Low, d.m_Prev, d.m_TotalVol, d.m_LastTime, d.m_ExchangeCode, d.m_Element);
            };
            api.OnTicksReceived += (id, sym, time, price, size) =>
                Rows("OnTicksReceived " + id + " " + sym, time.Length, i => string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} {1} x{2}", time[i], price[i], size[i]));
            api.OnMinutesReceived += (id, sym, time, o, h, l, c, v) =>
                Rows("OnMinutesReceived " + id + " " + sym, time.Length, i => string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm} O={1} H={2} L={3} C={4} V={5}", time[i], o[i], h[i], l[i], c[i], v[i]));
            api.OnDaysReceived += (id, sym, time, o, h, l, c, v, oi) =>
                Rows("OnDaysReceived " + id + " " + sym, time.Length, i => string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd} O={1} H={2} L={3} C={4} V={5} OI={6}", time[i], o[i], h[i], l[i], c[i], v[i], oi[i]));
            api.OnHistoryRequestCompleted += (id, sym) => Print("OnHistoryRequestCompleted {0} {1}", id, sym);
            api.OnHistoryRequestCanceled += (id, sym) => Print("OnHistoryRequestCanceled {0} {1}", id, sym);
            api.OnSymbolList += (sym, exch, list) =>
            {
                var rows = list.Where(c => c.m_Symbol != null).ToArray();
                Print("OnSymbolList symbol='{0}' exchange='{1}' {2} contracts", sym, exch, rows.Length);
                foreach (BCContractData c in rows)
                    Print("  {0} {1} '{2}' month={3} expires={4:yyyy-MM-dd} point={5} tick={6} unit={7}",
                        c.m_Symbol, c.m_ExchangeCode, c.m_Description, c.m_ExpMonth == 0 ? '-' : c.m_ExpMonth, c.m_ExpDate, c.m_PointValue, c.m_TickIncr, c.m_UnitCode);
            };
            Print("belrato ready: connect <login> <password> [<server> <port>] | disconnect | subscribe|unsubscribe <symbol>... | " +
                "ticks|minutes|days <id> <symbol> <from> <to> | cancel <id> | histserver <name|-> | histtimeout <s> | lookup <text> [<exchange>] | exchange <exchange> | drop");
        }

        // a history event: its size, the first two records and the last
        static void Rows(string head, int n, Func<int, string> row)
        {
            var text = new System.Text.StringBuilder(head + ": " + n + " records");
            for (int i = 0; i < n; i++)
                text.Append(i < 2 || i == n - 1 ? "\n  " + row(i) : i == 2 ? "\n  ..." : "");
            Print(text.ToString());
        }

        static DateTime Date(string s)
        {
            return DateTime.Parse(s, CultureInfo.InvariantCulture);
        }

        public override bool Command(string cmd, string[] args)
        {
            switch (cmd)
            {
                case "connect":
                    Print("Connect -> {0}", api.Connect(args.Length > 3 ? args[2] : "", args.Length > 3 ? UInt16.Parse(args[3]) : (UInt16)0, args[0], args.Length > 1 ? args[1] : ""));
                    return true;
                case "disconnect":
                    int ok = 0;
                    for (int i = 0; i < 100 && (ok = api.StartDisconnect()) != 1; i++)
                        Thread.Sleep(50);
                    Print("StartDisconnect -> {0}", ok);
                    Print("Disconnect -> {0}", api.Disconnect());
                    return true;
                case "subscribe":
                case "unsubscribe":
                    foreach (string s in args)
                        Print("{0} {1} -> {2}", cmd, s, cmd == "subscribe" ? api.Subscribe(s) : api.Unsubscribe(s));
                    Print("SendRTRequests -> {0}", api.SendRTRequests());
                    return true;
                case "ticks":
                    Print("RequestTicks -> {0}", api.RequestTicks(long.Parse(args[0]), args[1], Date(args[2]), Date(args[3])));
                    return true;
                case "minutes":
                    Print("RequestMinutes -> {0}", api.RequestMinutes(long.Parse(args[0]), args[1], Date(args[2]), Date(args[3])));
                    return true;
                case "days":
                    Print("RequestDays -> {0}", api.RequestDays(long.Parse(args[0]), args[1], Date(args[2]), Date(args[3])));
                    return true;
                case "cancel":
                    Print("CancelHistoryRequest -> {0}", api.CancelHistoryRequest(long.Parse(args[0])));
                    return true;
                case "histserver":
                    Print("SetHistoryServer -> {0}", api.SetHistoryServer(args[0] == "-" ? null : args[0]));
                    return true;
                case "histtimeout":
                    Print("SetHistoryTimeout -> {0}", api.SetHistoryTimeout(UInt16.Parse(args[0])));
                    return true;
                case "lookup":
                    Print("RequestSymbolList -> {0}", api.RequestSymbolList(args[0], args.Length > 1 ? args[1] : ""));
                    return true;
                case "exchange":
                    Print("RequestSymbolList -> {0}", api.RequestSymbolList("*", args[0]));
                    return true;
                case "drop":
                    ddfplus.Market.Drop();
                    Print("the stand-in market closed its connections");
                    return true;
            }
            return false;
        }

        public override void Stop()
        {
            api.Disconnect();
            instruments.Stop();
        }
    }
}
