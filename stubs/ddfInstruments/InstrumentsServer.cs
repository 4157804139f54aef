// Stand-in for the ddfplus instruments web service (http://extras.ddfplus.com/instruments/). It is reached as a web
// proxy on 127.0.0.1 (WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port)), so no request leaves this
// machine; the wildcard prefix lets it take the absolute addresses a proxy is sent, and it answers loopback clients
// only. It answers `?lookup=<part of a symbol>`, `?exchange=<channel>` or `?exchangemic=<MIC>` with
// <instruments><instrument .../>...</instruments> from its own instrument list, in which one instrument has no ddf
// symbol (QM), one no exchange MIC (^EURUSD) and one a point value with decimals (ZQ).
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace ddfInstruments
{
    public class InstrumentsServer
    {
        // symbol_ddf, base_code, exchange_channel, exchange, symbol_description, symbol_ddf_expire_month, point_value, tick_increment, unit_code, symbol_expire
        static readonly string[][] Instruments =
        {
            new[] { "ESZ26", "ES", "GBLX", "XCME", "E-Mini S&P 500 Dec 2026", "Z", "50", "25", "2", "2026-12-18" },
            new[] { "ESH27", "ES", "GBLX", "XCME", "E-Mini S&P 500 Mar 2027", "H", "50", "25", "2", "2027-03-19" },
            new[] { "NQZ26", "NQ", "GBLX", "XCME", "E-Mini Nasdaq-100 Dec 2026", "Z", "20", "25", "2", "2026-12-18" },
            new[] { "LEG27", "LE", "CME", "XCME", "Live Cattle Feb 2027", "G", "400", "25", "3", "2027-02-26" },
            new[] { "CLF27", "CL", "NYMEX", "XNYM", "Crude Oil Jan 2027", "F", "1000", "1", "2", "2026-12-21" },
            new[] { "NGF27", "NG", "NYMEX", "XNYM", "Natural Gas Jan 2027", "F", "10000", "1", "3", "2026-12-29" },
            new[] { "", "QM", "NYMEX", "XNYM", "E-mini Crude Oil Jan 2027", "F", "500", "25", "3", "2026-12-17" },
            new[] { "ZQF27", "ZQ", "GBLX", "XCBT", "30 Day Fed Funds Jan 2027", "F", "4166.67", "25", "4", "2027-01-29" },
            new[] { "GCG27", "GC", "COMEX", "XCEC", "Gold Feb 2027", "G", "100", "10", "2", "2027-02-24" },
            new[] { "VXF27", "VX", "CFE", "XCBF", "VIX Futures Jan 2027", "F", "1000", "5", "2", "2027-01-20" },
            new[] { "RSF27", "RS", "WCE", "XWCE", "Canola Jan 2027", "F", "20", "10", "2", "2027-01-14" },
            new[] { "IBM", "IBM", "NYSE", "XNYS", "International Business Machines", "", "1", "1", "2", "" },
            new[] { "MSFT", "MSFT", "NASDAQ", "XNAS", "Microsoft Corp", "", "1", "1", "2", "" },
            new[] { "SPY", "SPY", "AMEX", "XASE", "SPDR S&P 500 ETF Trust", "", "1", "1", "2", "" },
            new[] { "^EURUSD", "EURUSD", "FOREX", "", "Euro / US Dollar", "", "1", "1", "5", "" },
        };

        readonly HttpListener listener = new HttpListener();
        public int Port { get; private set; }

        public InstrumentsServer(int port)
        {
            Port = port;
            listener.Prefixes.Add("http://*:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // stopped
            }
            if (!IPAddress.IsLoopback(context.Request.RemoteEndPoint.Address))
            {
                context.Response.Abort();
                return;
            }
            var query = context.Request.QueryString;
            string lookup = query["lookup"], exchange = query["exchange"], mic = query["exchangemic"];
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<instruments>\n");
            foreach (string[] i in Instruments.Where(i =>
                (lookup == null || i[0].IndexOf(lookup, StringComparison.OrdinalIgnoreCase) >= 0)
                && (exchange == null || i[2] == exchange) && (mic == null || i[3] == mic)))
            {
                xml.AppendFormat("<instrument guid=\"ddf-{0}\" base_code=\"{1}\" exchange_channel=\"{2}\" symbol_description=\"{3}\"",
                    i[0].Length > 0 ? i[0] : i[1], i[1], i[2], System.Security.SecurityElement.Escape(i[4]));
                if (i[0].Length > 0)
                    xml.AppendFormat(" symbol_ddf=\"{0}\"", i[0]);
                if (i[3].Length > 0)
                    xml.AppendFormat(" exchange=\"{0}\"", i[3]);
                if (i[5].Length > 0)
                    xml.AppendFormat(" symbol_ddf_expire_month=\"{0}\" symbol_expire=\"{1}\"", i[5], i[9]);
                xml.AppendFormat(" point_value=\"{0}\" tick_increment=\"{1}\" unit_code=\"{2}\" />\n", i[6], i[7], i[8]);
            }
            xml.Append("</instruments>\n");
            byte[] body = Encoding.UTF8.GetBytes(xml.ToString());
            context.Response.ContentType = "text/xml";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
