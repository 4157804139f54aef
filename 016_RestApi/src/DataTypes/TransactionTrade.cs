using System;
using System.ComponentModel;

namespace RestApi.DataTypes
{
	/// Data Type for Transaction
	public class TransactionTrade
	{
		/// Unique identifier for trade
		[DisplayName("ID")]
		public int id { get; set; }
		/// Units for trade
		[DisplayName("Units")]
		public long units { get; set; }
		/// Profit or loss on trade
		[DisplayName("P/L")]
		public double pl { get; set; }
		/// Interst accrued during holding time of trade.
		[DisplayName("Interest")]
		public double interest { get; set; }
	}
}
