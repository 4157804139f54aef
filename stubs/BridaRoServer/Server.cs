// The BridaRo server stand-in's two listeners on 127.0.0.1, as 017 SolneRex speaks to them:
// TCP, one connection per subscription: the client sends one line ("function=subscribe|item=...|schema=...",
// "function=subscribe_time_sales|item=...", "function=subscribe_portfolio_balance|item=<account>",
// "function=subscribe_portfolio|item=<account>", "function=subscribe_orderbook|item=<account>") and gets
// whole "\r\n" lines, each in one send, until it sends "function=unsubscribe..." or closes;
// HTTP GET /T3OPEN/<service>?... answers text lines ("outcome=OK|..." / "outcome=KO|<message>" / "element=...").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BridaRoServer
{
    public class Server
    {
        class Session
        {
            public Socket Socket;
            public string Kind, Item;
            public Instrument Inst;

            public void Send(string line)
            {
                lock (this)
                    Socket.Send(Encoding.UTF8.GetBytes(line + "\r\n"));
            }
        }

        static readonly TimeZoneInfo Cet = FindCet();
        readonly Market m_market;
        readonly List<Session> m_sessions = new List<Session>();
        TcpListener m_tcp, m_http;
        Timer m_timer;
        volatile bool m_running;

        public int TcpPort { get; private set; }
        public int HttpPort { get; private set; }
        public Market Market { get { return m_market; } }

        public Server(int tcpPort, int httpPort, Market market)
        {
            TcpPort = tcpPort;
            HttpPort = httpPort;
            m_market = market;
            m_market.Publish += publish;
        }

        static TimeZoneInfo FindCet()
        {
            try { return TimeZoneInfo.FindSystemTimeZoneById("Europe/Budapest"); }
            catch (Exception) { return TimeZoneInfo.FindSystemTimeZoneById("Central Europe Standard Time"); }
        }

        public static DateTime CetNow()
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, Cet);
        }

        public void Start()
        {
            m_running = true;
            m_tcp = listen(TcpPort);
            TcpPort = ((IPEndPoint)m_tcp.LocalEndpoint).Port;
            m_http = listen(HttpPort);
            HttpPort = ((IPEndPoint)m_http.LocalEndpoint).Port;
            new Thread(() => accept(m_tcp, serve_stream)) { IsBackground = true }.Start();
            new Thread(() => accept(m_http, serve_http)) { IsBackground = true }.Start();
            m_timer = new Timer(_ => step(), null, 200, 200);
        }

        /// <summary>closes the listeners and every open connection, as a server going down does</summary>
        public void Stop()
        {
            m_running = false;
            m_timer.Dispose();
            m_tcp.Stop();
            m_http.Stop();
            lock (m_sessions)
            {
                foreach (Session s in m_sessions)
                    close(s.Socket);
                m_sessions.Clear();
            }
            m_market.Publish -= publish;
        }

        static TcpListener listen(int port)
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, port);
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start();
            return l;
        }

        void accept(TcpListener listener, Action<Socket> serve)
        {
            while (m_running)
            {
                try
                {
                    Socket s = listener.AcceptSocket();
                    new Thread(() => serve(s)) { IsBackground = true }.Start();
                }
                catch (Exception)
                {
                    if (!m_running)
                        return;
                }
            }
        }

        static void close(Socket s)
        {
            try { s.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            s.Close();
        }

        static Dictionary<string, string> fields(string line, char sep)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (string part in line.Split(sep))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    d[Uri.UnescapeDataString(part.Substring(0, eq))] = Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
            }
            return d;
        }

        // ---- TCP streams

        void serve_stream(Socket socket)
        {
            Session session = new Session { Socket = socket };
            try
            {
                using (StreamReader reader = new StreamReader(new NetworkStream(socket, false), Encoding.UTF8))
                {
                    string line;
                    while (m_running && null != (line = reader.ReadLine()))
                    {
                        Dictionary<string, string> f = fields(line, '|');
                        string function, item;
                        f.TryGetValue("function", out function);
                        f.TryGetValue("item", out item);
                        if (null == function || function.StartsWith("unsubscribe"))
                            break;
                        subscribe(session, function, item ?? "", f.ContainsKey("schema") && f["schema"].Contains("best_ask2"));
                    }
                }
            }
            catch (Exception) { }
            lock (m_sessions)
                m_sessions.Remove(session);
            close(socket);
        }

        void subscribe(Session session, string function, string item, bool depth)
        {
            List<string> first = new List<string>();
            session.Item = item;
            if (function == "subscribe" || function == "subscribe_time_sales")
            {
                session.Inst = m_market.Find(item);
                session.Kind = function == "subscribe_time_sales" ? "trades" : depth ? "depth" : "quotes";
                if (null != session.Inst && session.Kind != "trades")
                    lock (m_market)
                        first.Add(session.Kind == "depth" ? m_market.DepthLine(session.Inst) : m_market.QuoteLine(session.Inst));
            }
            else
            {
                session.Kind = function == "subscribe_portfolio_balance" ? "balance" : function == "subscribe_portfolio" ? "portfolio"
                    : function == "subscribe_orderbook" ? "orders" : null;
                if (null != session.Kind)
                    first = m_market.Snapshot(session.Kind, item);
            }
            lock (m_sessions)
            {
                foreach (string l in first)
                    session.Send(l);
                if (!m_sessions.Contains(session))
                    m_sessions.Add(session);
            }
        }

        void step()
        {
            lock (m_market)
            {
                m_market.Step();
                foreach (Session s in sessions(s => null != s.Inst))
                {
                    try
                    {
                        s.Send(s.Kind == "depth" ? m_market.DepthLine(s.Inst) : s.Kind == "trades" ? m_market.TradeLine(s.Inst) : m_market.QuoteLine(s.Inst));
                    }
                    catch (Exception) { }
                }
            }
        }

        void publish(string kind, string account, string line)
        {
            foreach (Session s in sessions(s => s.Kind == kind && s.Item == account))
            {
                try { s.Send(line); }
                catch (Exception) { }
            }
        }

        List<Session> sessions(Func<Session, bool> which)
        {
            lock (m_sessions)
                return m_sessions.Where(which).ToList();
        }

        // ---- HTTP requests

        void serve_http(Socket socket)
        {
            try
            {
                using (NetworkStream stream = new NetworkStream(socket, true))
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string request = reader.ReadLine() ?? "";
                    for (string h = reader.ReadLine(); !string.IsNullOrEmpty(h); h = reader.ReadLine()) { }
                    string[] parts = request.Split(' ');
                    string status = "200 OK", body = "";
                    if (parts.Length < 2 || parts[0] != "GET" || !parts[1].StartsWith("/T3OPEN/"))
                        status = "404 Not Found";
                    else
                    {
                        string path = parts[1].Substring("/T3OPEN/".Length);
                        int q = path.IndexOf('?');
                        body = answer(q < 0 ? path : path.Substring(0, q), fields(q < 0 ? "" : path.Substring(q + 1), '&'));
                        if (null == body)
                            status = "404 Not Found";
                    }
                    byte[] content = Encoding.UTF8.GetBytes(body ?? "");
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: "
                        + content.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(content, 0, content.Length);
                }
            }
            catch (Exception) { }
        }

        string answer(string service, Dictionary<string, string> p)
        {
            Func<string, string> arg = k => p.ContainsKey(k) ? p[k] : "";
            switch (service)
            {
                case "http_server_status":
                    return "outcome=OK";
                case "get_conti":
                    return "outcome=OK|conti=" + string.Join("", Market.Accounts.Select(a => a + ";"));
                case "search":
                    {
                        string pattern = arg("pattern").ToUpperInvariant();
                        IEnumerable<Instrument> found = arg("tipoRicerca") == "S"
                            ? m_market.Instruments.Where(i => i.Name == pattern && i.Market == arg("borsa") && i.Isin == arg("mercato"))
                            : m_market.Instruments.Where(i => i.Name.Contains(pattern) || i.Description.Contains(pattern));
                        return string.Join("\r\n", found.Select(i => "element=" + i.Market + "|" + i.Isin + "|" + i.Code + "|" + i.Description + "|" + i.Name));
                    }
                case "get_history":
                    {
                        Instrument inst = m_market.Find(arg("item"));
                        DateTime from;
                        if (null == inst)
                            return "outcome=KO|unknown item " + arg("item");
                        if (!DateTime.TryParseExact(arg("dataDa"), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out from))
                            return "outcome=KO|bad dataDa " + arg("dataDa");
                        List<string> lines = m_market.History(inst, arg("frequency"), from);
                        return null == lines ? "outcome=KO|bad frequency " + arg("frequency") : string.Join("\r\n", lines);
                    }
                case "generic_order":
                    {
                        string error;
                        Order o = m_market.Place(arg("item"), arg("action"), arg("qr"), arg("tipoPrezzo"), p.ContainsKey("prezzo") ? p["prezzo"] : null, out error);
                        return null == o ? "outcome=KO|" + error : "outcome=OK|numOrdine=" + o.Id + "|di=" + o.Time;
                    }
                case "cancel_order":
                    {
                        int id;
                        string error = "bad numOrdine " + arg("numOrdine");
                        return int.TryParse(arg("numOrdine"), out id) && m_market.Cancel(id, p.ContainsKey("di") ? p["di"] : null, out error)
                            ? "outcome=OK" : "outcome=KO|" + error;
                    }
            }
            return null;
        }
    }
}
