/*
 * One open trade, as GET Trades lists it.
 */
using System;
using System.ComponentModel;

namespace RestApi.DataTypes
{
	/// Data Type for Trade
	public class TradeData
	{
		/// Trade ID
		[DisplayName("ID")]
		public int id { get; set; }
		/// Units
		[DisplayName("Units")]
		public int units { get; set; }
		/// buy/sell
		[DisplayName("Side")]
		public string side { get; set; }
		/// Instrument name
		[DisplayName("Instrument")]
		public string instrument { get; set; }
		/// Date/Time
		[DisplayName("Time")]
		public DateTime time { get; set; }
		/// Open price
		[DisplayName("Price")]
		public double price { get; set; }
		/// Take profit
		[DisplayName("Take Profit")]
		public double takeProfit { get; set; }
		/// Stop loss
		[DisplayName("Stop Loss")]
		public double stopLoss { get; set; }
		/// Trailing stop
		[DisplayName("Trailing Stop")]
		public double trailingStop { get; set; }
	};
}
