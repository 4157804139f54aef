/*
 * Holds the transactions parsed from GET transactions, plus the nextPage string, as public fields
 * rather than properties.
 */
using RestApi.Communications;
using RestApi.DataTypes;
using System.Collections.Generic;

namespace RestApi.Communications
{
	/// Used to Parse response from GET Accounts/{accountId}/transactions
	public class TransactionsResponse
	{
		public List<Transaction> transactions;
		public string nextPage;
	};
}
