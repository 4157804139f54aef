/*
 * One account transaction (an order created, a trade opened, reduced or closed); the trade it
 * opened or reduced is held as a TransactionTrade.
 */
using System;
using System.ComponentModel;

namespace RestApi.DataTypes
{
	/// Data Type for Transaction
	public class Transaction
	{
		/// Transaction ID
		[DisplayName("ID")]
		public int id { get; set; }
		/// Account ID
		[DisplayName("Account")]
		public int accountId { get; set; }
		/// Date/Time
		[DisplayName("Time")]
		public DateTime time { get; set; }
		/// Transaction type
		[DisplayName("Type")]
		public string type { get; set; }
		/// Instrument name
		[DisplayName("Instrument")]
		public string instrument { get; set; }
		/// buy/sell
		[DisplayName("Side")]
		public string side { get; set; }
		/// Units
		[DisplayName("Units")]
		public long units { get; set; }
		/// Price
		[DisplayName("Price")]
		public double price { get; set; }
		/// Profit or loss realized
		[DisplayName("P/L")]
		public double pl { get; set; }
		/// Interest realized
		[DisplayName("Interest")]
		public double interest { get; set; }
		/// Account balance after the transaction
		[DisplayName("Balance")]
		public double accountBalance { get; set; }
		/// Order the transaction belongs to
		[DisplayName("Order ID")]
		public int orderId { get; set; }
		/// Trade closed by the transaction
		[DisplayName("Trade ID")]
		public int tradeId { get; set; }
		/// Trade opened by the transaction
		public TransactionTrade tradeOpened { get; set; }
		/// Trade reduced by the transaction
		public TransactionTrade tradeReduced { get; set; }
	}
}
