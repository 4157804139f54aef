/*
 * Request state carrying a transaction callback and a heartbeat callback.
 */
using RestApi.DataTypes;

namespace RestApi
{
	public class OrdersListenerState : RequestState
	{
		public TransactionCallback trans_callback;
		public HeartbeatCallback hbit_callback;
	};
} //namespace
