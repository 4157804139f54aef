// Stands in for the forex REST server's HTTP side: JSON over HTTP on 127.0.0.1, under /v1/, with the price and event
// streams sent as one JSON object a line, heartbeats between.
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace RestServer
{
	public class Server
	{
		readonly HttpListener listener = new HttpListener();
		public readonly Market market = new Market();
		public int TickMs = 250, HeartbeatMs = 1000;
		volatile bool running;
		static readonly JsonSerializerSettings json = new JsonSerializerSettings
			{ DateTimeZoneHandling = DateTimeZoneHandling.Utc, DefaultValueHandling = DefaultValueHandling.Ignore };

		public Server(int port)
		{
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public void Start()
		{
			listener.Start();
			running = true;
			new Thread(Loop) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			running = false;
			listener.Close();
		}

		void Loop()
		{
			while(running)
			{
				try
				{
					HttpListenerContext c = listener.GetContext();
					new Thread(() => Handle(c)) { IsBackground = true }.Start();
				}
				catch(Exception) { }
			}
		}

		void Handle(HttpListenerContext c)
		{
			HttpListenerRequest rq = c.Request;
			string[] p = rq.Url.AbsolutePath.Trim('/').Split('/');
			NameValueCollection q = new NameValueCollection(rq.QueryString);
			if(rq.HttpMethod == "POST")
				foreach(string kv in new StreamReader(rq.InputStream).ReadToEnd().Split('&').Where(s => s.Contains("=")))
					q[Uri.UnescapeDataString(kv.Substring(0, kv.IndexOf('=')))] = Uri.UnescapeDataString(kv.Substring(kv.IndexOf('=') + 1).Replace('+', ' '));
			int code = 200;
			object res;
			try
			{
				if(p.Length < 2 || p[0] != "v1") throw new KeyNotFoundException();
				if(p[1] == "stream")
				{
					Stream(c.Response, p, q);
					return;
				}
				lock(market)
					res = p[1] == "accounts" ? Accounts(p, q, rq.HttpMethod, rq.Url.GetLeftPart(UriPartial.Path))
						: p[1] == "instruments" ? new { instruments = Market.Instruments.Keys.Select(i => new { instrument = i,
							displayName = i.Replace('_', '/'), pip = Market.Pip(i).ToString(CultureInfo.InvariantCulture), maxTradeUnits = 10000000 }) }
						: p[1] == "prices" ? new { time = (DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks / 10,
							prices = Symbols(q).Select(i => new { tick = Market.Tick(i, DateTime.UtcNow) }) }
						: p[1] == "candles" ? (object)new { instrument = q["instrument"], granularity = q["granularity"] ?? "S5",
							candles = Market.Candles(q["instrument"] ?? "", q["granularity"] ?? "S5", Date(q["start"]), Date(q["end"]),
								int.Parse(q["count"] ?? "500"), q["candleFormat"] != "midpoint") }
						: throw new KeyNotFoundException();
			}
			catch(KeyNotFoundException)
			{
				code = 404;
				res = new { code = 404, message = "Not found: " + rq.Url.AbsolutePath };
			}
			catch(Exception e)
			{
				code = 400;
				res = new { code = 400, message = e.Message };
			}
			try
			{
				byte[] b = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(res, json));
				c.Response.StatusCode = code;
				c.Response.ContentType = "application/json";
				c.Response.ContentLength64 = b.Length;
				c.Response.OutputStream.Write(b, 0, b.Length);
				c.Response.Close();
			}
			catch(Exception) { }
		}

		static DateTime? Date(string s)
		{
			return s == null ? (DateTime?)null : DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		static string[] Symbols(NameValueCollection q)
		{
			string[] s = (q["instruments"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			foreach(string i in s)
				if(!Market.Instruments.ContainsKey(i)) throw new ArgumentException("Invalid instrument: " + i);
			return s;
		}

		static int Int(NameValueCollection q, string key, int def)
		{
			return q[key] == null ? def : int.Parse(q[key]);
		}

		static double Num(NameValueCollection q, string key)
		{
			return q[key] == null ? 0 : double.Parse(q[key], CultureInfo.InvariantCulture);
		}

		object Accounts(string[] p, NameValueCollection q, string method, string path)
		{
			if(p.Length == 2)
				return new { accounts = new[] { new { accountId = Market.AccountId, accountName = "Primary", accountCurrency = "USD",
					marginRate = Market.MarginRate, accountPropertyName = Market.Properties } } };
			if(p[2] != Market.AccountId.ToString()) throw new KeyNotFoundException();
			string what = p.Length > 3 ? p[3] : "";
			int count = Int(q, "count", 50), maxId = Int(q, "maxId", int.MaxValue), minId = Int(q, "minId", 0);
			if(what == "" && p.Length == 3) return market.Details();
			if(what == "positions" && p.Length == 4) return new { positions = market.Positions() };
			if(what == "transactions" && p.Length == 5)
				return new { transaction = market.transactions.FirstOrDefault(t => t["id"].ToString() == p[4]) ?? throw new KeyNotFoundException() };
			if(what == "transactions")
				return Market.Page("transactions", market.transactions, t => (int)t["id"], count, maxId, minId, path);
			if(what == "trades" && p.Length == 4)
				return Market.Page("trades", market.trades.Select(t => new { t.id, t.units, t.side, t.instrument, t.time, t.price,
					t.takeProfit, t.stopLoss, t.trailingStop }).ToList(), t => t.id, count, maxId, minId, path);
			if(what == "orders" && p.Length == 4 && method == "POST")
				return market.Place(new Trade { instrument = q["instrument"], units = Int(q, "units", 0), side = q["side"], type = q["type"] ?? "market",
					price = Num(q, "price"), expiry = Date(q["expiry"]) ?? default(DateTime), lowerBound = Num(q, "lowerBound"),
					upperBound = Num(q, "upperBound"), takeProfit = Num(q, "takeProfit"), stopLoss = Num(q, "stopLoss"), trailingStop = Num(q, "trailingStop") });
			if(what == "orders" && p.Length == 4)
				return Market.Page("orders", market.orders, t => t.id, count, maxId, minId, path);
			throw new KeyNotFoundException();
		}

		/// stream/prices?instruments=..: a tick of each instrument every TickMs; stream/events: each new transaction;
		/// a heartbeat every HeartbeatMs, until the client or the server goes
		void Stream(HttpListenerResponse r, string[] p, NameValueCollection q)
		{
			string[] symbols = p.Length > 2 && p[2] == "prices" ? Symbols(q) : null;
			if(symbols == null && (p.Length < 3 || p[2] != "events")) throw new KeyNotFoundException();
			BlockingCollection<object> events = new BlockingCollection<object>();
			Action<Dictionary<string, object>> added = t => events.Add(new { transaction = t });
			if(symbols == null)
				market.TransactionAdded += added;
			try
			{
				r.ContentType = "application/json";
				r.SendChunked = true;
				DateTime beat = DateTime.UtcNow;
				while(running)
				{
					object e;
					List<object> lines = new List<object>();
					if(symbols != null)
					{
						Thread.Sleep(TickMs);
						lines.AddRange(symbols.Select(i => new { tick = Market.Tick(i, DateTime.UtcNow) }));
					}
					else if(events.TryTake(out e, TickMs))
						lines.Add(e);
					if(DateTime.UtcNow >= beat.AddMilliseconds(HeartbeatMs))
					{
						beat = DateTime.UtcNow;
						lines.Add(new { heartbeat = new { time = beat } });
					}
					if(lines.Count == 0) continue;
					byte[] b = Encoding.UTF8.GetBytes(string.Concat(lines.Select(l => JsonConvert.SerializeObject(l, json) + "\r\n")));
					r.OutputStream.Write(b, 0, b.Length);
					r.OutputStream.Flush();
				}
				r.Close();
			}
			catch(Exception) { }
			finally
			{
				market.TransactionAdded -= added;
			}
		}
	}
}
