using RestApi.Communications;
using RestApi.DataTypes;
using System;
using System.Collections.Generic;

namespace RestApi
{
	/// Delegates for responses

	/// Account Positions Callback
	public delegate void AccountPositionsCallback(int account, Communications.PositionsResponse positions);
	/// Account Details Callback
	public delegate void AccountDetailsCallback(int account, DataTypes.AccountDetails account_details);
	/// Account Transactions Callback
	public delegate void AccountTransactionsCallback(int account, Communications.TransactionsResponse transactions);
}

namespace RestApi.DataTypes
{
	/// Delegates for state changes
	/// Error Callback 
	[Serializable]
	public delegate void ErrorCallback(int ErrCode, string ErrText);
	/// History Callback, both candle types
	[Serializable]
	public delegate void HistoryCallback(int id, List<CandleTrade> ht, List<CandleAskBid> ht_ask_bid);
	/// Price Callback
	[Serializable]
	public delegate void PriceCallback(List<Price> pr);
	/// Transaction Callback
	[Serializable]
	public delegate void TransactionCallback(List<Transaction> tr);
	/// Heartbeat Callback
	[Serializable]
	public delegate void HeartbeatCallback(Heartbeat hbit);
}
