// RestApiExample.exe <port> [instrument units side type price]: reads the account, prices and candles from the REST
// server on 127.0.0.1:<port> (stubs/RestServer), places the order given (default EUR_USD 1000 buy market) and prints all.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using RestApi;
using RestApi.DataTypes;

namespace RestApiExample
{
	public static class Program
	{
		static string F(double d)
		{
			return d.ToString(CultureInfo.InvariantCulture);
		}

		public static int Main(string[] args)
		{
			if(args.Length < 1)
			{
				Console.Error.WriteLine("usage: RestApiExample.exe <port> [instrument units side type price]");
				return 1;
			}
			Client c = new Client(int.Parse(args[0]));
			string symbol = args.Length > 1 ? args[1] : "EUR_USD", side = args.Length > 3 ? args[3] : "buy", type = args.Length > 4 ? args[4] : "market";
			int units = args.Length > 2 ? int.Parse(args[2]) : 1000, account = 0;
			double price = args.Length > 5 ? double.Parse(args[5], CultureInfo.InvariantCulture) : 0;

			Client.Wait(c.Accounts(l => l.ForEach(a => Console.WriteLine("account " + (account = a.accountId) + " " + a.accountName + " "
				+ a.accountCurrency + " marginRate " + F(a.marginRate) + " properties " + a.AccountProperties))));
			Client.Wait(c.Instruments(account, l => Console.WriteLine("instruments " + string.Join(" ", l.Select(i => i.instrument + "(pip " + i.pip + ")")))));
			PriceCallback prices = l => l.ForEach(p => Console.WriteLine("price " + p.tick.instrument + " " + p.tick.time.ToString("o") + " bid " + F(p.tick.bid) + " ask " + F(p.tick.ask)));
			HeartbeatCallback beat = h => Console.WriteLine("heartbeat " + h.heartbeat.time.ToString("o"));
			Client.Wait(c.Prices("EUR_USD,GBP_USD,USD_JPY", false, prices, null));
			RatesRequestState stream = c.Prices(symbol, true, prices, beat);
			OrdersListenerState events = c.Events(l => l.ForEach(t => Console.WriteLine("transaction " + t.id + " " + t.type + " " + t.side + " " + t.units + " " + t.instrument + " at " + F(t.price))), beat);

			DateTime end = DateTime.UtcNow, start = end.AddMinutes(-5);
			Client.Wait(c.History(1, symbol, "M1", "midpoint", start, end, (id, ht, ab) => ht.ForEach(k => Console.WriteLine("candle " + k.time.ToString("o")
				+ " mid O " + F(k.openMid) + " H " + F(k.highMid) + " L " + F(k.lowMid) + " C " + F(k.closeMid) + " V " + k.volume + (k.complete ? "" : " (forming)")))));
			Client.Wait(c.History(2, symbol, "M1", "bidask", start, end, (id, ht, ab) => ab.ForEach(k => Console.WriteLine("candle " + k.time.ToString("o")
				+ " bid/ask O " + F(k.openBid) + "/" + F(k.openAsk) + " C " + F(k.closeBid) + "/" + F(k.closeAsk)))));

			Client.Wait(c.PlaceOrder(account, symbol, units, side, type, price, r => Console.WriteLine("order " + r.instrument + " at " + F(r.price)
				+ ": id " + r.GetID() + ", ids " + string.Join(",", r.GetIDs()) + ", buy " + r.IsBuyOrder() + ", filled " + r.GetFilledSize(units) + " of " + units)));
			Client.Wait(c.Orders(account, 2, l => l.ForEach(o => Console.WriteLine("pending order " + o.id + " " + o.type + " " + o.side + " " + o.units + " " + o.instrument + " at " + F(o.price)))));
			Client.Wait(c.Trades(account, 2, l => l.ForEach(t => Console.WriteLine("open trade " + t.id + " " + t.side + " " + t.units + " " + t.instrument + " at " + F(t.price)))));
			AccountDetailsState details = c.AccountDetails(account, 0, new AccountCallbacks
			{
				account_details_callback = (a, d) => Console.WriteLine("account " + a + " balance " + F(d.balance) + " unrealizedPl " + F(d.unrealizedPl)
					+ " realizedPl " + F(d.realizedPl) + " marginUsed " + F(d.marginUsed) + " marginAvail " + F(d.marginAvail) + " trades " + d.openTrades + " orders " + d.openOrders),
				account_positions_callback = (a, p) => p.positions.ForEach(x => Console.WriteLine("position " + x.side + " " + x.units + " " + x.instrument + " avg " + F(x.avgPrice))),
				account_transactions_callback = (a, t) => Console.WriteLine("account " + a + " has " + t.transactions.Count + " transactions")
			});
			Client.Wait(details.IsCompleted, details.IsTimeouted, () => { details.Stop(); return true; });

			Thread.Sleep(1500);
			stream.Stop();
			events.Stop();
			while(c.reading > 0)
				Thread.Sleep(20); // the stopped streams' reads end before the runtime does
			return 0;
		}
	}
}
