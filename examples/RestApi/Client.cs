// The client side that 016 RestApi leaves to its caller: builds the requests, starts them with the library's request
// states, reads the JSON into its response types and hands the results to the callbacks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using RestApi;
using RestApi.Communications;
using RestApi.DataTypes;

namespace RestApiExample
{
	public class Client
	{
		readonly string url;
		public int timeout = 10000;
		public int reading; // requests started whose reads have not ended yet
		public ErrorCallback error = (code, text) => Console.WriteLine("error " + code + ": " + text);

		public Client(int port)
		{
			url = "http://127.0.0.1:" + port + "/v1/";
			ServicePointManager.DefaultConnectionLimit = 20;
		}

		static T Json<T>(string s)
		{
			return JsonConvert.DeserializeObject<T>(s);
		}

		/// points the state at the path and starts it; done gets the whole answer, or each line of a stream/ path
		public T Start<T>(T st, string path, Action<string> done, string post = null) where T : RequestState
		{
			st.request = (HttpWebRequest)WebRequest.Create(url + path);
			st.request.Proxy = null;
			st.request.Timeout = timeout;
			st.request_str = path;
			if(post != null)
			{
				st.request.Method = "POST";
				st.request.ContentType = "application/x-www-form-urlencoded";
				byte[] b = Encoding.UTF8.GetBytes(post);
				using(Stream s = st.request.GetRequestStream())
					s.Write(b, 0, b.Length);
			}
			string err = "";
			Interlocked.Increment(ref reading);
			if(!st.Start(ar => OnResponse(ar, path.StartsWith("stream/"), done), ref err))
			{
				Interlocked.Decrement(ref reading);
				error(0, err);
			}
			return st;
		}

		void OnResponse(IAsyncResult ar, bool streamed, Action<string> done)
		{
			RequestState st = (RequestState)ar.AsyncState;
			try
			{
				st.response = (HttpWebResponse)st.request.EndGetResponse(ar);
				st.responseStream = st.response.GetResponseStream();
				st.responseStream.BeginRead(st.bufferRead, 0, RequestState.BUFFER_SIZE, r => OnRead(r, streamed, done), st);
			}
			catch(Exception e)
			{
				Fail(st, e);
			}
		}

		void OnRead(IAsyncResult ar, bool streamed, Action<string> done)
		{
			RequestState st = (RequestState)ar.AsyncState;
			try
			{
				int n = st.responseStream.EndRead(ar);
				if(n > 0)
				{
					st.requestData.Append(Encoding.UTF8.GetString(st.bufferRead, 0, n));
					string data = st.requestData.ToString();
					int end = data.LastIndexOf('\n');
					if(streamed && end >= 0)
					{
						st.requestData.Remove(0, end + 1);
						foreach(string line in data.Substring(0, end).Split('\n'))
							if(line.Trim() != "")
								done(line.Trim());
					}
					st.responseStream.BeginRead(st.bufferRead, 0, RequestState.BUFFER_SIZE, r => OnRead(r, streamed, done), st);
					return;
				}
				if(!streamed)
					done(st.requestData.ToString());
				st.completed = true;
				Interlocked.Decrement(ref reading);
			}
			catch(Exception e)
			{
				Fail(st, e);
			}
		}

		void Fail(RequestState st, Exception e)
		{
			st.completed = true;
			Interlocked.Decrement(ref reading);
			if(st.request == null || (e as WebException)?.Status == WebExceptionStatus.RequestCanceled)
				return; // stopped: Stop lets go of the request
			HttpWebResponse r = (e as WebException)?.Response as HttpWebResponse;
			error(r == null ? 0 : (int)r.StatusCode, r == null ? e.Message : new StreamReader(r.GetResponseStream()).ReadToEnd());
		}

		/// waits until the request is completed or timed out, and stops it then
		public static bool Wait(Func<bool> completed, Func<bool> timeouted, Func<bool> stop)
		{
			while(!completed() && !timeouted())
				Thread.Sleep(20);
			return completed() || !stop();
		}

		public static bool Wait(RequestState st)
		{
			return Wait(st.IsCompleted, st.IsTimeouted, st.Stop);
		}

		public RequestState Accounts(Action<List<Account>> cb)
		{
			return Start(new RequestState(), "accounts", s => cb(Json<AccountsResponse>(s).accounts));
		}

		public RequestState Instruments(int account, Action<List<Instrument>> cb)
		{
			return Start(new RequestState(), "instruments?accountId=" + account, s => cb(Json<InstrumentsResponse>(s).instruments));
		}

		public AccountDetailsState AccountDetails(int account, int trans_id, AccountCallbacks cbs)
		{
			AccountDetailsState st = new AccountDetailsState(account, trans_id, cbs);
			string a = "accounts/" + account;
			Start(st.account_details_state, a, s => cbs.account_details_callback(account, Json<AccountDetails>(s)));
			Start(st.account_positions_state, a + "/positions", s => cbs.account_positions_callback(account, Json<PositionsResponse>(s)));
			Start(st.account_transactions_state, a + "/transactions?minId=" + trans_id, s => cbs.account_transactions_callback(account, Json<TransactionsResponse>(s)));
			return st;
		}

		/// candles of symbol from start to end, candle_fmt "midpoint" or "bidask"
		public HistoryRequestState History(int id, string symbol, string granularity, string candle_fmt, DateTime start, DateTime end, HistoryCallback cb)
		{
			HistoryRequestState st = new HistoryRequestState { id = id, symbol = symbol, granularity = granularity, candle_fmt = candle_fmt, start = start, end = end, callback = cb };
			return Start(st, "candles?instrument=" + symbol + "&granularity=" + granularity + "&candleFormat=" + candle_fmt
				+ "&start=" + start.ToString("yyyy-MM-ddTHH:mm:ssZ") + "&end=" + end.ToString("yyyy-MM-ddTHH:mm:ssZ"), s =>
			{
				if(st.candle_fmt == "bidask")
					st.callback(st.id, null, Json<CandlesAskBidResponse>(s).candles);
				else
					st.callback(st.id, Json<CandlesTradeResponse>(s).candles, null);
			});
		}

		/// polls the prices of symbols ("EUR_USD,USD_JPY"), or streams them with heartbeats
		public RatesRequestState Prices(string symbols, bool stream, PriceCallback cb, HeartbeatCallback hbit_cb)
		{
			RatesRequestState st = new RatesRequestState { symbol = symbols, callback = cb, hbit_callback = hbit_cb };
			return Start(st, (stream ? "stream/prices" : "prices") + "?instruments=" + symbols, s =>
			{
				if(!stream)
					st.callback(Json<PricesResponse>(s).prices);
				else if(s.StartsWith("{\"heartbeat\""))
					st.hbit_callback(Json<Heartbeat>(s));
				else
					st.callback(new List<Price> { Json<Price>(s) });
				st.prev_str = s;
			});
		}

		/// listens to the account's transactions as they happen
		public OrdersListenerState Events(TransactionCallback cb, HeartbeatCallback hbit_cb)
		{
			OrdersListenerState st = new OrdersListenerState { trans_callback = cb, hbit_callback = hbit_cb };
			return Start(st, "stream/events", s =>
			{
				if(s.StartsWith("{\"heartbeat\""))
					st.hbit_callback(Json<Heartbeat>(s));
				else
					st.trans_callback(new List<Transaction> { Json<TransactionResponse>(s).transaction });
			});
		}

		/// type "market", or "limit", "stop", "marketIfTouched" at price
		public RequestState PlaceOrder(int account, string symbol, int units, string side, string type, double price, Action<OrderResponse> cb)
		{
			return Start(new RequestState { symbol = symbol, count = units }, "accounts/" + account + "/orders", s => cb(Json<OrderResponse>(s)),
				"instrument=" + symbol + "&units=" + units + "&side=" + side + "&type=" + type + (type == "market" ? "" : "&price=" + price.ToString(CultureInfo.InvariantCulture)));
		}

		/// reads pages from path on, following nextPage; each reads a page and returns its nextPage
		RequestState Paged(string path, Func<string, string> each)
		{
			return Start(new RequestState(), path, s =>
			{
				string next = each(s);
				if(!string.IsNullOrEmpty(next))
					Wait(Paged(next.Substring(url.Length), each));
			});
		}

		/// the account's pending orders, count a page
		public RequestState Orders(int account, int count, Action<List<Order>> cb)
		{
			return Paged("accounts/" + account + "/orders?count=" + count, s =>
			{
				OrdersResponse r = Json<OrdersResponse>(s);
				cb(r.orders);
				return r.nextPage;
			});
		}

		/// the account's open trades, count a page
		public RequestState Trades(int account, int count, Action<List<TradeData>> cb)
		{
			return Paged("accounts/" + account + "/trades?count=" + count, s =>
			{
				TradesResponse r = Json<TradesResponse>(s);
				cb(r.trades);
				return r.nextPage;
			});
		}
	}
}
