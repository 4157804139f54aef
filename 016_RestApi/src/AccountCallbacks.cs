/*
 * Holds one callback field for each of the account details, positions and transactions requests.
 */
namespace RestApi
{
	public class AccountCallbacks
	{
		public AccountDetailsCallback account_details_callback;
		public AccountPositionsCallback account_positions_callback;
		public AccountTransactionsCallback account_transactions_callback;
	}
} //namespace
