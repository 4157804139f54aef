/*
 * One pending order, as GET Orders lists it.
 */
using System;
using System.ComponentModel;

namespace RestApi.DataTypes
{
	/// Data Type for Order
	public class Order
	{
		/// Order ID
		[DisplayName("ID")]
		public int id { get; set; }
		/// Instrument name
		[DisplayName("Instrument")]
		public string instrument { get; set; }
		/// Units
		[DisplayName("Units")]
		public int units { get; set; }
		/// buy/sell
		[DisplayName("Side")]
		public string side { get; set; }
		/// limit/stop/marketIfTouched
		[DisplayName("Type")]
		public string type { get; set; }
		/// Date/Time
		[DisplayName("Time")]
		public DateTime time { get; set; }
		/// Order price
		[DisplayName("Price")]
		public double price { get; set; }
		/// Take profit
		[DisplayName("Take Profit")]
		public double takeProfit { get; set; }
		/// Stop loss
		[DisplayName("Stop Loss")]
		public double stopLoss { get; set; }
		/// Expiry Date/Time
		[DisplayName("Expiry")]
		public DateTime expiry { get; set; }
		/// Upper price bound
		[DisplayName("Upper Bound")]
		public double upperBound { get; set; }
		/// Lower price bound
		[DisplayName("Lower Bound")]
		public double lowerBound { get; set; }
		/// Trailing stop
		[DisplayName("Trailing Stop")]
		public double trailingStop { get; set; }
	};
}
