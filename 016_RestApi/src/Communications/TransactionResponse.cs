/*
 * Wraps the single transaction parsed from a GET transaction-by-ID response.
 */
using RestApi.Communications;
using RestApi.DataTypes;

namespace RestApi.Communications
{
	/// Used to Parse response from GET Accounts/{accountId}/transactionId
	public class TransactionResponse
	{
		public Transaction transaction;
	};
}
