/*
 * Balances and margin of one account, as GET Accounts/{accountId} returns them.
 */
using System;

namespace RestApi.DataTypes
{
	/// Data Type for Account Details
	public class AccountDetails
	{
		/// Account ID
		public int accountId { get; set; }
		/// Account name
		public string accountName { get; set; }
		/// Account balance
		public double balance { get; set; }
		/// Profit or loss of the open trades
		public double unrealizedPl { get; set; }
		/// Profit or loss of the closed trades
		public double realizedPl { get; set; }
		/// Margin held by the open trades
		public double marginUsed { get; set; }
		/// Margin still available
		public double marginAvail { get; set; }
		/// Number of open trades
		public int openTrades { get; set; }
		/// Number of pending orders
		public int openOrders { get; set; }
		/// Account margin rate
		public double marginRate { get; set; }
		/// Account currency
		public string accountCurrency { get; set; }
	};
}
