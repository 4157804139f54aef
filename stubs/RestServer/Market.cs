// Stands in for the forex REST server's market and account: prices follow the clock, market orders fill at the bid or
// ask against the open trades of the other side (oldest first), pending orders wait, every change is a transaction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestServer
{
	public class Trade
	{
		public int id;
		public string instrument, side, type;
		public int units;
		public double price, takeProfit, stopLoss, trailingStop, upperBound, lowerBound;
		public DateTime time, expiry;
	}

	public class Market
	{
		public const int AccountId = 1001;
		public static readonly string[] Properties = { "FIFO", "NoHedging" };
		public const double MarginRate = 0.02;
		public static readonly Dictionary<string, double> Instruments = new Dictionary<string, double>
			{ { "EUR_USD", 1.1 }, { "GBP_USD", 1.3 }, { "USD_JPY", 110.0 } };

		public double balance = 100000, realizedPl;
		public readonly List<Trade> trades = new List<Trade>(), orders = new List<Trade>();
		public readonly List<Dictionary<string, object>> transactions = new List<Dictionary<string, object>>();
		public event Action<Dictionary<string, object>> TransactionAdded;
		int nextId = 1000;

		public static double Pip(string instrument) { return instrument.EndsWith("_JPY") ? 0.01 : 0.0001; }

		/// the mid price moves with the clock, so history and live prices agree
		public static double Mid(string instrument, DateTime t)
		{
			double s = (t - new DateTime(2000, 1, 1)).TotalSeconds;
			return Math.Round(Instruments[instrument] * (1 + 0.002 * Math.Sin(s / 900) + 0.0004 * Math.Sin(s / 13)), instrument.EndsWith("_JPY") ? 3 : 5);
		}
		public static double Bid(string i, DateTime t) { return Math.Round(Mid(i, t) - Pip(i), 5); }
		public static double Ask(string i, DateTime t) { return Math.Round(Mid(i, t) + Pip(i), 5); }

		public static Dictionary<string, object> Tick(string i, DateTime t)
		{
			return new Dictionary<string, object> { { "instrument", i }, { "time", t }, { "bid", Bid(i, t) }, { "ask", Ask(i, t) } };
		}

		/// candles from start to end (or count of them up to end or now), granularity S5, M1, H4, D ...
		public static List<Dictionary<string, object>> Candles(string i, string granularity, DateTime? start, DateTime? end, int count, bool bidask)
		{
			if(!Instruments.ContainsKey(i)) throw new ArgumentException("Invalid instrument: " + i);
			int n = granularity.Length > 1 ? int.Parse(granularity.Substring(1)) : 1;
			int g = n * ("SMHD".IndexOf(granularity[0]) is int k && k >= 0 ? new[] { 1, 60, 3600, 86400 }[k] : throw new ArgumentException("Invalid granularity: " + granularity));
			DateTime now = DateTime.UtcNow, to = end ?? now;
			DateTime from = start ?? to.AddSeconds(-g * (double)count);
			if(to > now) to = now;
			long first = (long)Math.Ceiling((from - DateTime.MinValue).TotalSeconds / g) * g;
			List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
			for(DateTime t = DateTime.MinValue.AddSeconds(first); t <= to && res.Count < Math.Max(count, 1) && res.Count < 5000; t = t.AddSeconds(g))
			{
				DateTime close = t.AddSeconds(g) < now ? t.AddSeconds(g) : now;
				double[] mids = Enumerable.Range(0, 5).Select(j => Mid(i, t.AddTicks((close - t).Ticks * j / 4))).ToArray();
				Dictionary<string, object> c = new Dictionary<string, object> { { "time", t } };
				if(bidask)
					foreach(string side in new[] { "Bid", "Ask" })
					{
						double d = side == "Bid" ? -Pip(i) : Pip(i);
						c["open" + side] = Math.Round(mids[0] + d, 5); c["high" + side] = Math.Round(mids.Max() + d, 5);
						c["low" + side] = Math.Round(mids.Min() + d, 5); c["close" + side] = Math.Round(mids[4] + d, 5);
					}
				else
				{
					c["openMid"] = mids[0]; c["highMid"] = mids.Max(); c["lowMid"] = mids.Min(); c["closeMid"] = mids[4];
				}
				c["volume"] = 1 + (int)((close - t).TotalSeconds / 5);
				c["complete"] = close < now;
				res.Add(c);
			}
			return res;
		}

		/// profit of closing n units of the trade at price, in the account currency
		static double Pl(Trade t, double price, int n)
		{
			double pl = (price - t.price) * n * (t.side == "buy" ? 1 : -1);
			return Math.Round(t.instrument.EndsWith("_USD") ? pl : pl / price, 4);
		}

		public Dictionary<string, object> Details()
		{
			DateTime now = DateTime.UtcNow;
			double upl = trades.Sum(t => Pl(t, t.side == "buy" ? Bid(t.instrument, now) : Ask(t.instrument, now), t.units));
			double used = Math.Round(trades.Sum(t => t.units * (t.instrument.StartsWith("USD") ? 1 : Mid(t.instrument, now)) * MarginRate), 4);
			return new Dictionary<string, object> { { "accountId", AccountId }, { "accountName", "Primary" }, { "balance", Math.Round(balance, 4) },
				{ "unrealizedPl", upl }, { "realizedPl", Math.Round(realizedPl, 4) }, { "marginUsed", used },
				{ "marginAvail", Math.Round(balance + upl - used, 4) }, { "openTrades", trades.Count }, { "openOrders", orders.Count },
				{ "marginRate", MarginRate }, { "accountCurrency", "USD" } };
		}

		public List<Dictionary<string, object>> Positions()
		{
			return trades.GroupBy(t => t.instrument).Select(g => new Dictionary<string, object> { { "instrument", g.Key },
				{ "side", g.First().side }, { "units", g.Sum(t => t.units) },
				{ "avgPrice", Math.Round(g.Sum(t => t.price * t.units) / g.Sum(t => t.units), 5) } }).ToList();
		}

		Dictionary<string, object> Log(string type, Trade o, params object[] more)
		{
			Dictionary<string, object> tr = new Dictionary<string, object> { { "id", nextId++ }, { "accountId", AccountId },
				{ "time", DateTime.UtcNow }, { "type", type }, { "instrument", o.instrument }, { "side", o.side }, { "units", o.units },
				{ "price", o.price } };
			for(int j = 0; j + 1 < more.Length; j += 2)
				tr[(string)more[j]] = more[j + 1];
			tr["accountBalance"] = Math.Round(balance, 4);
			transactions.Add(tr);
			TransactionAdded?.Invoke(tr);
			return tr;
		}

		/// POST orders: a market order fills now, the others wait as pending orders
		public Dictionary<string, object> Place(Trade o)
		{
			if(o.instrument == null || !Instruments.ContainsKey(o.instrument)) throw new ArgumentException("Invalid instrument: " + o.instrument);
			if(o.units <= 0) throw new ArgumentException("Invalid units");
			if(o.side != "buy" && o.side != "sell") throw new ArgumentException("Invalid side: " + o.side);
			DateTime now = DateTime.UtcNow;
			o.time = now;
			Dictionary<string, object> res = new Dictionary<string, object> { { "instrument", o.instrument }, { "time", now } };
			if(o.type != "market")
			{
				if(o.type != "limit" && o.type != "stop" && o.type != "marketIfTouched") throw new ArgumentException("Invalid type: " + o.type);
				if(o.price <= 0) throw new ArgumentException("Missing price");
				if(o.expiry == default(DateTime)) o.expiry = now.AddDays(1);
				o.id = (int)Log(o.type.ToUpper() + "_ORDER_CREATE", o, "expiry", o.expiry)["id"];
				orders.Add(o);
				res["price"] = o.price;
				res["orderOpened"] = new { o.id, o.units, o.side, o.takeProfit, o.stopLoss, o.trailingStop };
				return res;
			}
			o.price = o.side == "buy" ? Ask(o.instrument, now) : Bid(o.instrument, now);
			res["price"] = o.price;
			int left = o.units;
			double pl = 0;
			List<object> closed = new List<object>();
			object reduced = null;
			foreach(Trade t in trades.Where(t => t.instrument == o.instrument && t.side != o.side).ToList())
			{
				int n = Math.Min(left, t.units);
				double p = Pl(t, o.price, n);
				pl += p; balance += p; realizedPl += p; left -= n;
				if(n == t.units)
				{
					trades.Remove(t);
					closed.Add(new { t.id, t.units, t.side });
					Log("TRADE_CLOSE", new Trade { instrument = t.instrument, side = t.side, units = n, price = o.price }, "tradeId", t.id, "pl", p);
				}
				else
				{
					t.units -= n;
					reduced = new { t.id, units = n, t.side, pl = p, interest = 0.0 };
				}
				if(left == 0) break;
			}
			Trade opened = null;
			if(left > 0)
			{
				opened = new Trade { id = nextId++, instrument = o.instrument, side = o.side, units = left, price = o.price, time = now,
					takeProfit = o.takeProfit, stopLoss = o.stopLoss, trailingStop = o.trailingStop };
				trades.Add(opened);
				res["tradeOpened"] = new { opened.id, opened.units, opened.side, opened.takeProfit, opened.stopLoss, opened.trailingStop };
			}
			if(closed.Count > 0) res["tradesClosed"] = closed;
			if(reduced != null) res["tradeReduced"] = reduced;
			Log("MARKET_ORDER_CREATE", o, "pl", Math.Round(pl, 4), "interest", 0.0,
				"tradeOpened", opened == null ? null : new { opened.id, opened.units }, "tradeReduced", reduced);
			return res;
		}

		/// newest first, count at a time below maxId, with the link of the next page
		public static object Page<T>(string name, List<T> all, Func<T, int> id, int count, int maxId, int minId, string link)
		{
			List<T> page = all.Where(x => id(x) <= maxId && id(x) >= minId).OrderByDescending(id).Take(count + 1).ToList();
			string next = page.Count > count ? link + "?count=" + count + "&maxId=" + id(page[count]) + (minId > 0 ? "&minId=" + minId : "") : "";
			return new Dictionary<string, object> { { name, page.Take(count) }, { "nextPage", next } };
		}
	}
}
