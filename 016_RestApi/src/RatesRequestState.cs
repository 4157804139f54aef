/*
 * Request state holding price and heartbeat callbacks and the previous JSON string, which starts
 * empty.
 */
using RestApi.DataTypes;

namespace RestApi
{
	public class RatesRequestState : RequestState
	{
		public PriceCallback callback;
		public HeartbeatCallback hbit_callback;
		public string prev_str; // previous json string

		public RatesRequestState() : base()
		{
			callback = null;
			prev_str = "";
		}
	}; //RatesState
} //namespace
