/*
 * Tracks three account requests (details, positions, transactions) that share one id, along with a
 * transaction id and the given callbacks. The group counts as completed only when all three
 * requests complete. Stop stops all three.
 */
namespace RestApi
{
	public class AccountDetailsState
	{
		public AccountState account_details_state;
		public AccountState account_positions_state;
		public AccountState account_transactions_state;
		public int trans_id;
		public AccountCallbacks account_callbacks;

		public AccountDetailsState(int _id, int _trans_id, AccountCallbacks _account_callbacks)
		{
			account_details_state = new AccountState(_id);
			account_positions_state = new AccountState(_id);
			account_transactions_state = new AccountState(_id);

			account_callbacks = _account_callbacks;
			trans_id = _trans_id;
		}

		public bool IsCompleted()
		{
			return account_details_state.IsCompleted()
				&& account_positions_state.IsCompleted()
				&& account_transactions_state.IsCompleted();
		}

		/// <summary>
		/// A single stalled request is enough to treat the whole group as timed out, even if the
		/// other two have finished.
		/// </summary>
		public bool IsTimeouted()
		{
			return account_details_state.IsTimeouted()
				|| account_positions_state.IsTimeouted()
				|| account_transactions_state.IsTimeouted();
		}

		public void Stop()
		{
			account_details_state.Stop();
			account_positions_state.Stop();
			account_transactions_state.Stop();
		}
	}; //AccountDetailsState
} //namespace
