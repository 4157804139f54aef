using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RestApi;
using RestApi.Communications;
using RestApi.DataTypes;
using RestApiExample;
using Xunit;

namespace BackEnd.Tests.RestApi
{
	/// 016 through the example's client, against the REST stub on a free loopback port
	public class RestApiTests : IDisposable
	{
		readonly RestServer.Server server;
		readonly Client client;
		readonly List<string> errors = new List<string>();

		public RestApiTests()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			server = new RestServer.Server(port) { TickMs = 50, HeartbeatMs = 200 };
			server.Start();
			client = new Client(port) { error = (c, t) => { lock(errors) errors.Add(c + " " + t); } };
		}

		public void Dispose()
		{
			server.Stop();
		}

		static void Until(Func<bool> f)
		{
			for(int i = 0; i < 250 && !f(); i++)
				Thread.Sleep(20);
			Assert.True(f());
		}

		OrderResponse Place(int units, string side, string type = "market", double price = 0)
		{
			OrderResponse r = null;
			Assert.True(Client.Wait(client.PlaceOrder(1001, "EUR_USD", units, side, type, price, x => r = x)));
			return r;
		}

		[Fact]
		public void RequestStateCompletesTimesOutAndStops()
		{
			string got = null;
			RequestState st = client.Start(new RequestState(), "accounts", s => got = s);
			Until(st.IsCompleted);
			Assert.Contains("\"accountId\":1001", got);
			Assert.False(st.IsTimeouted());

			client.timeout = 300;
			RatesRequestState stream = client.Prices("EUR_USD", true, l => { }, h => { });
			Assert.False(stream.IsTimeouted());
			Until(stream.IsTimeouted);
			Assert.False(stream.IsCompleted());
			Assert.True(stream.Stop());
			Assert.True(stream.IsCompleted() && !stream.IsTimeouted() && !stream.InProcess && stream.request == null);

			client.timeout = 10000;
			string err = "";
			Assert.False(new RequestState().Start(ar => { }, ref err)); // nothing to send
			Until(client.Start(new RequestState(), "accounts/99", s => { }).IsCompleted);
			Assert.StartsWith("404 ", errors.Single());
		}

		[Fact]
		public void OnlyAStoppedRequestEndsSilently()
		{
			client.timeout = 0; // the request times out within Start, before it is marked in process
			Assert.True(client.Start(new RequestState(), "accounts", s => { }).IsCompleted());
			client.timeout = 10000;
			RatesRequestState stream = client.Prices("EUR_USD", true, l => { }, h => { });
			Until(() => stream.response != null);
			stream.Stop();
			Until(() => client.reading == 0); // the stopped stream's read has ended
			Assert.Equal("0 The operation has timed out.", errors.Single());
		}

		[Fact]
		public void AccountDetailsAggregateThreeSubRequests()
		{
			Place(1000, "buy");
			AccountDetails d = null;
			PositionsResponse p = null;
			TransactionsResponse t = null;
			AccountDetailsState st = client.AccountDetails(1001, 0, new AccountCallbacks { account_details_callback = (a, x) => d = x,
				account_positions_callback = (a, x) => p = x, account_transactions_callback = (a, x) => t = x });
			Until(st.IsCompleted);
			Assert.Equal(1, d.openTrades);
			Assert.Equal(100000, d.balance);
			Assert.Equal(1000, p.positions.Single().units);
			Assert.Equal(1000, t.transactions.Single().tradeOpened.units);
			st.account_transactions_state.completed = false;
			Assert.False(st.IsCompleted());
			st.Stop();
			Assert.True(st.IsCompleted());
		}

		[Fact]
		public void HistoryCandlesReachTheCallback()
		{
			DateTime end = DateTime.UtcNow.Date.AddHours(-1), start = end.AddMinutes(-10);
			List<CandleTrade> ht = null;
			List<CandleAskBid> ab = null;
			int ids = 0;
			Client.Wait(client.History(7, "EUR_USD", "M1", "midpoint", start, end, (id, h, a) => { ids += id; ht = h ?? ht; ab = a ?? ab; }));
			Client.Wait(client.History(8, "EUR_USD", "M1", "bidask", start, end, (id, h, a) => { ids += id * 10; ht = h ?? ht; ab = a ?? ab; }));
			Assert.Equal(87, ids);
			Assert.Equal(11, ht.Count); // start and end both inclusive
			Assert.Equal(start, ht[0].time);
			Assert.Equal(end, ht.Last().time);
			Assert.True(ht.All(c => c.complete && c.lowMid <= c.openMid && c.openMid <= c.highMid));
			Assert.Equal(ht.Select(c => c.time), ab.Select(c => c.time));
			Assert.True(ab.All(c => c.closeAsk > c.closeBid));
		}

		[Fact]
		public void PricesAndOrderEventsReachTheCallbacksWithHeartbeats()
		{
			List<Price> polled = null, ticks = new List<Price>();
			List<Transaction> trans = new List<Transaction>();
			int beats = 0, eventBeats = 0;
			Client.Wait(client.Prices("EUR_USD,USD_JPY", false, l => polled = l, null));
			Assert.Equal(new[] { "EUR_USD", "USD_JPY" }, polled.Select(p => p.tick.instrument));

			RatesRequestState rates = client.Prices("USD_JPY", true, l => { lock(ticks) ticks.AddRange(l); }, h => beats++);
			OrdersListenerState orders = client.Events(l => { lock(trans) trans.AddRange(l); }, h => eventBeats++);
			Until(() => eventBeats > 0);
			Place(500, "sell");
			Until(() => trans.Count == 1 && ticks.Count >= 4 && beats > 0);
			Assert.Equal("sell", trans[0].side);
			Assert.Equal(500, trans[0].units);
			lock(ticks) Assert.True(ticks.All(p => p.tick.instrument == "USD_JPY" && p.tick.ask > p.tick.bid));
			Assert.False(rates.IsCompleted() || orders.IsCompleted());
			rates.Stop();
			orders.Stop();
			Assert.Empty(errors);
		}

		[Fact]
		public void OrderResultHelpers()
		{
			OrderResponse buy = Place(1000, "buy");
			Assert.Equal(new[] { buy.tradeOpened.id }, buy.GetIDs());
			Assert.Equal(buy.tradeOpened.id, buy.GetID());
			Assert.True(buy.IsBuyOrder());
			Assert.Equal(1000, buy.GetFilledSize(1000));

			OrderResponse reduce = Place(400, "sell");
			Assert.Equal(buy.tradeOpened.id, reduce.GetID());
			Assert.False(reduce.IsBuyOrder());

			OrderResponse flip = Place(1000, "sell"); // closes the 600 left, opens 400
			Assert.Equal(new[] { flip.tradeOpened.id, buy.tradeOpened.id }, flip.GetIDs());
			Assert.Equal(400, flip.tradeOpened.units);
			Assert.False(flip.IsBuyOrder());

			OrderResponse limit = Place(300, "buy", "limit", 1.0);
			Assert.Equal(limit.orderOpened.id, limit.GetID());
			Assert.True(limit.IsBuyOrder());
			Assert.Equal(0, limit.GetFilledSize(300));

			OrderResponse closed = new OrderResponse { tradeOpened = new OrderTrade(), tradesClosed = new List<OrderTrade> { new OrderTrade { id = 5, side = "sell" } } };
			Assert.Equal(5, closed.GetID());
			Assert.Equal(new[] { 5 }, closed.GetIDs());
			Assert.True(closed.IsBuyOrder());
			OrderResponse none = new OrderResponse();
			Assert.Equal(0, none.GetID());
			Assert.Empty(none.GetIDs());
			Assert.False(none.IsBuyOrder());
			Assert.Equal(100, none.GetFilledSize(100));
		}

		[Fact]
		public void AccountPropertiesJoinTheNames()
		{
			List<Account> accounts = null;
			Client.Wait(client.Accounts(l => accounts = l));
			Assert.Equal("FIFONoHedging", accounts.Single().AccountProperties);
			Assert.Equal("", new Account { accountPropertyName = new List<string>() }.AccountProperties);
			Assert.Throws<NullReferenceException>(() => new Account().AccountProperties);
		}
	}
}
