/*
 * Declares the commands a client issues: connect and disconnect, set the history server and its
 * timeout, subscribe and unsubscribe contracts, request or cancel history by an Int64 TransID over
 * a start and finish time, and request symbol lists. Every method returns an Int32.
 */
using System;
using System.Runtime.InteropServices;

namespace belrato
{
	/// <summary>
	/// Only a Guid is given here, and unlike the event interfaces no ComVisible or InterfaceType
	/// attribute is set.
	/// </summary>
	[Guid("1c67fed5-8286-40ff-a2ab-3c86ce5631f5")]
	public interface IBC_APIInterface
	{
		Int32 Connect(String strServer, UInt16 numPort, String strLogin, String strPassword);
		
		Int32 SetHistoryServer(String strServer);

		Int32 SetHistoryTimeout(UInt16 Timeout);

		Int32 Disconnect();

		Int32 Subscribe(String strContract);

		Int32 Unsubscribe(String strContract);

		Int32 RequestTicks(Int64 TransID, String strContract, DateTime StartTime, DateTime FinishTime);
		
		Int32 RequestMinutes(Int64 TransID, String strContract, DateTime StartTime, DateTime FinishTime);
		
		Int32 RequestDays(Int64 TransID, String strContract, DateTime StartTime, DateTime FinishTime);				
	
		Int32 CancelHistoryRequest(Int64 TransID);
		
		Int32 OnDestroy();

		Int32 SendRTRequests();

		Int32 RequestSymbolList(String strSymbol, String strExchange);

		Int32 StartDisconnect();
	}
}
