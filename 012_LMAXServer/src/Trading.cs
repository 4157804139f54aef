/*
 * Exposes trading operations and the trading data collections over one shared ICore context. The
 * constructor creates the position, account, balance and order collections, each of which hooks
 * itself to the context's connection events, and Dispose disposes all four. PlaceOrder registers
 * the order with Orders before sending it, so that rejections and session events can match it by
 * instruction id. It returns an id that packs the instruction id with the instrument id, and
 * CancelOrder unpacks that id to build the cancel request.
 */
using System.Collections.Generic;
using System.Diagnostics;

using Com.Lmax.Api;
using Com.Lmax.Api.Order;
using Com.Lmax.Api.Reject;

using LMAX.Common;
using static LMAX.Common.Utils;

namespace LMAX.Server
{
	/// <summary>
	/// Shared context that every collection receives: session, symbology, trading data, login
	/// parameters and connection state events.
	/// </summary>
	interface ICore : IProcessingCtx
	{
		ISession Session { get;}
		ISymbology Symbology { get; }
		ITradingData TradingData { get; }
		LoginParams Settings { get;}
		LoginParams Params { get;}
		event TConnectionStateChanged ConnectionStateChanged;
		ConnectionState State { get; }
	}
	sealed internal class Trading : MarshalByRefObjectInfiniteLifeTime, ITrading, ITradingData
	{
		private readonly ICore m_ctx;
		private readonly Positions m_positions;
		private readonly Accounts m_accounts;
		private readonly AccountBalances m_account_balances;
		private readonly Orders m_orders;
		public Trading(ICore m_ctx)
		{
			this.m_ctx = m_ctx;

			m_positions = new Positions(m_ctx);
			m_accounts = new Accounts(m_ctx);
			m_account_balances = new AccountBalances(m_ctx);
			m_orders = new Orders(m_ctx);
		}
		public string PlaceOrder(OrderPlaceParams _params)
		{
			// The generated id becomes the order's instruction id in both Orders and the session
			// request.
			string _order_id = Utils.RequestIDGenStr;
			try
			{
				switch (_params.Category)
				{
				case OrderCategory.Limit:
				{
					m_orders.Add(_params, _order_id);
					// The success callback only asserts that the session echoes back the same
					// instruction id.
					m_ctx.Session.PlaceLimitOrder(new LimitOrderSpecification(_order_id, _params.InstrumentID, (decimal)_params.Price, _params.ConractsForPlace, _params.TIF)
						, id => { Trace.Assert(_order_id == id); }
						, Utils.FailureCallback(string.Format("place order {0} failed", _params))
					);
				}
				break;
				case OrderCategory.Market:
				{
					m_orders.Add(_params, _order_id);
					m_ctx.Session.PlaceMarketOrder(new MarketOrderSpecification(_order_id, _params.InstrumentID, _params.ConractsForPlace, _params.TIF)
						, id => { Trace.Assert(_order_id == id); }
						, Utils.FailureCallback(string.Format("place order {0} failed", _params))
					);
				}
				break;
				case OrderCategory.Stop:
				{
					m_orders.Add(_params, _order_id);
					m_ctx.Session.PlaceStopOrder(new StopOrderSpecification(_order_id, _params.InstrumentID, (decimal)_params.Price, _params.ConractsForPlace, _params.TIF)
						, id => { Trace.Assert(_order_id == id); }
						, Utils.FailureCallback(string.Format("place order {0} failed", _params))
					);
				}
				break;
				default:
					// Caught below; since nothing was added for this order, the removal finds
					// nothing, and PlaceOrder still returns an id.
					throw new LMAXException(string.Format("OrderCategory {0} not supported", _params.Category));
				}
			}
			catch (LMAXException _e)
			{
				// Only LMAXException is caught; the order added above then becomes a rejection
				// carrying the exception message.
				m_orders.Remove(_params, _order_id, _e.Message);
			}
			return LMAX.Common.Utils.OrderID2String(_order_id, _params.InstrumentID);
		}
		public void CancelOrder(string _id)
		{
			string _intr_id; long _instrID;
			LMAX.Common.Utils.String2OrderID(_id, out _intr_id, out _instrID);
			// The cancel request gets its own fresh request id; the order is named by its
			// instruction and instrument id.
			m_ctx.Session.CancelOrder(new Com.Lmax.Api.Order.CancelOrderRequest(Utils.RequestIDGenStr, _instrID, _intr_id)
				, id => { }
				, Utils.FailureCallback(string.Format("cancel order {0} failed", _id))
			);

		}
		public IAccounts Accounts
		{ get { return m_accounts; } }
		public IAccountBalance AccountBalance
		{ get { return m_account_balances; } }
		public IPositions Positions
		{ get { return m_positions; } }
		public IOrders Orders
		{ get { return m_orders; } }
		private volatile bool disposed = false;
		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
			m_positions.Dispose();
			m_accounts.Dispose();
			m_account_balances.Dispose();
			m_orders.Dispose();
		}
	}
}
