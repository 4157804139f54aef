/*
 * Describes the result of posting an order: an order left open, a trade opened, trades closed or a
 * trade reduced, each held as an OrderTrade. IsInitedTrade treats a null entry, or one whose id is
 * 0, as absent, and the helpers use it to decide which entry speaks for the order. GetID and
 * IsBuyOrder check tradeOpened, then orderOpened, then tradeReduced, then the first closed trade,
 * so the first filled slot wins.
 */
using RestApi.Communications;
using RestApi.DataTypes;
using System.Collections.Generic;

namespace RestApi.Communications
{
	/// Used to communicate order activity
	public class OrderTrade
	{
		/// ID of the new/reduced/open Trade.
		public int id { get; set; }
		/// Units for new/reduced/open Trade.
		public int units { get; set; }
		/// Trade side.
		public string side { get; set; }
		/// Trade take profit
		public double takeProfit { get; set; }
		/// Trade stop loss
		public double stopLoss { get; set; }
		/// Trade trailing stop
		public double trailingStop { get; set; }
	}

	/// Used to Parse response from POST order REST call
	public class OrderResponse
	{
		/// Is order trade inited
		public static bool IsInitedTrade(OrderTrade trade)
        {
            // An id of 0 counts as not set, which matches GetID returning 0 when no ID is found.
            return (trade != null) && (0 != trade.id);
        }

		/// Instrument
		public string instrument { get; set; }
		/// Date/Time
		public string time { get; set; }
		/// Fill price
		public double price { get; set; }
		/// Information about the order posted to the system
		public OrderTrade orderOpened { get; set; }
		/// Information about the trade opened
		public OrderTrade tradeOpened { get; set; }
		/// Information about the trade closed
		public List<OrderTrade> tradesClosed { get; set; }
		/// Informaiton about trade reduced
		public OrderTrade tradeReduced { get; set; }

		/// Return order ID, returns 0 if no id is found
		public int GetID()
		{
			// Example: with tradeOpened null and orderOpened.id 7, the result is 7 even if
			// tradesClosed also has entries.
			int id = IsInitedTrade(tradeOpened) ? tradeOpened.id :
            	IsInitedTrade(orderOpened) ? orderOpened.id :
				IsInitedTrade(tradeReduced) ? tradeReduced.id :
				(tradesClosed != null && tradesClosed.Count > 0) ? tradesClosed[0].id :
				0;

			return id;
		}

		/// Return list of all order IDs, list is empty if there is no information about IDs
		public List<int> GetIDs()
		{
			List<int> ids = new List<int>();

	        if (IsInitedTrade(tradeOpened))
			{
		          ids.Add(tradeOpened.id);
			}
	        if (IsInitedTrade(orderOpened))
			{
                ids.Add(orderOpened.id);
			}
	        if (IsInitedTrade(tradeReduced))
			{
	            ids.Add(tradeReduced.id);
			}
	        // Every closed trade is added, in list order, after the other ids; unlike the single
	        // entries, these skip the IsInitedTrade check.
	        if (tradesClosed != null)
	        {
		          foreach (OrderTrade tr in tradesClosed)
				  {
		              ids.Add(tr.id);
				  }
			}

			return ids;
		}

		/// Returns true if this is a buy order
		public bool IsBuyOrder()
		{
			// A reduced or closed trade was on the opposite side, so "sell" there means this order
			// was a buy; with no data at all the result is false.
			bool isBuy =
				IsInitedTrade(tradeOpened) ? "buy" == tradeOpened.side :
            	IsInitedTrade(orderOpened) ? "buy" == orderOpened.side :
            	IsInitedTrade(tradeReduced) ? "sell" == tradeReduced.side : // closes if opposite order is placed
				(tradesClosed != null && tradesClosed.Count > 0) ? "sell" == tradesClosed[0].side : // closes if opposite order is placed
				false;

			return isBuy;
		}

		/// Return the fill price, returns 0 if it could not be parsed
		/// Execution/fill price will vary depending on order type issued and
		/// subsequence fills associated with the order.
		/// Check response for breakdown
		public double GetFillPrice()
		{
			double price = 0.0;

			return price;
		}

		/// Returns number of units filled, assumes order filled completely if no information is available
		public int GetFilledSize(int units)
		{
			// check if there is an order open
			int unitsOpen = 0;
			if (null != orderOpened)
				unitsOpen += orderOpened.units;

			// Example: units 100 with orderOpened.units 40 gives 60; with no orderOpened the full
			// 100 is returned.
			int unitsFilled = units - unitsOpen;

			return unitsFilled;
		}
	}
}
