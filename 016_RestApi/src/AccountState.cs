/*
 * A request state tagged with the id passed to its constructor.
 */
namespace RestApi
{
	public class AccountState : RequestState
	{
		public int id;

		public AccountState(int _id) : base()
		{
			id = _id;
		}
	}; //AccountState
} //namespace
