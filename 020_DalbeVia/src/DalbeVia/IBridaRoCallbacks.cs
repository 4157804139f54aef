/*
 * Declares the callback contract that each client implements so the service can push events to it
 * over the duplex channel. Every operation is one-way, so no reply message goes back to the
 * service. The service converts enum codes and states to plain ints before calling.
 */
using System.Linq;
using System.ServiceModel;

namespace DalbeVia
{
    // Clients need to implement this interface to get information back from service calles
    // like price update event, execution report on orders etc
    public interface IBridaRoCallbacks
    {
        [OperationContract(IsOneWay = true)]
        void BridaRoInfo(int code, int addressee, string info);

		[OperationContract(IsOneWay = true)]
		void OnConnectionState(int state);

		[OperationContract(IsOneWay = true)]
		void OnOrderState(
			string account,
			string symbol,
			int id,
			int q,
			int qFilled,
			int action,
			double limitPrice,
			double stopPrice,
			double executionPrice,
			int state
		);

		[OperationContract(IsOneWay = true)]
		void OnRealTime(RTTick tick);

		[OperationContract(IsOneWay = true)]
		void OnStatusLine(SLData tick);

		[OperationContract(IsOneWay = true)]
		void OnHistoryTicks(int reqID, HTick[] ticks);

		[OperationContract(IsOneWay = true)]
		void OnHistoryBars(int reqID, HBar[] bars);

		[OperationContract(IsOneWay = true)]
		void OnSymbolSearch(string pattern, Symbol[] symbols);

		[OperationContract(IsOneWay = true)]
		void OnDOM(int id, DOMData data);

		[OperationContract(IsOneWay = true)]
		void OnBalance(string account, double balance);

		[OperationContract(IsOneWay = true)]
		void OnPosition(string account, string symbol_hash, int quantity, double avg_price);

		[OperationContract(IsOneWay = true)]
		void OnPositionPL(string account, string symbol_hash, double openPL, string currency);
    }
}
