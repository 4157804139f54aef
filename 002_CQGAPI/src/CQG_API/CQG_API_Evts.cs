/*
 * Defines the callback and command contracts for a trading connection exposed to COM. One delegate
 * type per callback mirrors the fifteen methods of ITS_APIEvents, the dual interface a client
 * implements to receive notifications. ITS_APIInterface lists the commands, each returning Int32.
 * OECConnectParams is the argument of Initialize. Commands and callbacks share the struct types
 * from the data-type file, for example OECDataInfo for Subscribe and OnTicksReceived.
 */
#region References

using CQG_API;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using CQG.Trader.Core;
using CQG;
using CQG.Market.Domain.Data;

#endregion

namespace CQG_API
{
	#region [0] Delegats

	/// <summary>
	/// Each delegate has the same parameter list as the ITS_APIEvents method of the same name, so a
	/// handler written for one fits the other.
	/// </summary>
	public delegate void OnConnectedDelegate();
	public delegate void OnConnectFailedDelegate(String strReason);
	public delegate void OnDisconnectedDelegate(Boolean Unexpected);

	// Accounts info

	public delegate void OnAccountListDelegate(String[] Accounts, String[] AccountNames);
	public delegate void OnPriceChangedDelegate(OECRTDataArr RTData);

	public delegate void OnTicksReceivedDelegate(OECDataInfo DataInfo, OECTickData TickData);
	public delegate void OnBarsReceivedDelegate(OECDataInfo DataInfo, OECBarData BarData);
	public delegate void OnErrorDelegate(String strMessage);
	
	public delegate void OnOrderConfirmedDelegate(OECOrderConfirmedEvent OrderConfirmedEvent);
	public delegate void OnOrderFilledDelegate(OECOrderFilledEvent OrderFilledEvent);
	public delegate void OnContractDataDelegate(OECContractData ContractData);
	public delegate void OnOrderStateDelegate(OECOrderStateEvent OrderStateEvent);
	public delegate void OnAvgPositionChangedDelegate(OECAvgPositionChangedEvent AvgPositionChangedEvent);
	public delegate void OnContractStatusDelegate(String Contr, String FullName, bool bReady);
	public delegate void OnDOMChangedDelegate(Int32 ContrID, OECDOMRowArr DOMData);


	#endregion

	#region [1] Events Class

	/// <summary>
	/// Event Interface
	/// </summary>
	[Guid("8ad92afe-c982-4a9f-98ed-70959dc7f414"),InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface ITS_APIEvents : IDisposable
	{
		/// <summary>
		/// The interface is dual, so clients can bind through the vtable or through IDispatch, and
		/// because it extends IDisposable every implementer must also provide Dispose.
		/// </summary>
		void OnConnected();
		void OnConnectFailed(String strReason);
		void OnDisconnected(Boolean Unexpected);
		/// <summary>
		/// Accounts and AccountNames are two separate arrays, so a name is found in the second
		/// array at its account's position in the first.
		/// </summary>
		void OnAccountList(String[] Accounts, String[] AccountNames);
		void OnPriceChanged(OECRTDataArr RTData);
		void OnTicksReceived(OECDataInfo DataInfo, OECTickData TickData);
		void OnBarsReceived(OECDataInfo DataInfo, OECBarData BarData);
		void OnError(String strMessage);		
		void OnContractData(OECContractData ContractData);
		void OnOrderState(OECOrderStateEvent OrderStateEvent);
		void OnOrderFilled(OECOrderFilledEvent OrderFilledEvent);
		void OnOrderConfirmed(OECOrderConfirmedEvent OrderConfirmedEvent);
		void OnAvgPositionChanged(OECAvgPositionChangedEvent AvgPositionChangedEvent);
		void OnDOMChanged(Int32 ContrID, OECDOMRowArr DOMData);
		void OnContractStatus(String Contr, String FullName, bool bReady);
	}

	#endregion

	#region [2] OEC_ALL

	[Guid("6e112fe8-245c-4a2c-8784-8e5278833d99")]
	public interface ITS_APIInterface
	{
		/// <summary>
		/// Takes the server, port, login and remoting flag in one OECConnectParams; Connect itself
		/// takes no arguments.
		/// </summary>
		Int32 Initialize( OECConnectParams ConnectParams );

		Int32 UnInitialize();

		Int32 RequestAccountList();

		Int32 Connect();

		Int32 Disconnect();
		
        Int32 IsContractReady(String strContract);

		Int32 Subscribe(OECDataInfo SubscrInfo);

		Int32 Unsubscribe(OECDataInfo SubscrInfo);

		Int32 RequestHistory( OECHistoryRequestParams HistoryRequestParams);

		Int32 RequestSymbolList();

		Int32 RequestContractList(OECContractData ContractData);

		Int32 PlaceOrder(String strContract, OECOrderParams OrderParams);

		/// <summary>
		/// One contract string applies to all orders in OrderCollParams.m_Params.
		/// </summary>
		Int32 PlaceOrderColl(String strContract, OECOrderCollParams OrderCollParams);

		Int32 CancelOrder(Int32 IntOrderID);

		Int32 RequestPositionInfo(String strContract);

		Int32 SendCurrentPrices();
		
		Int32 StartReplay(OECReplayType ReplayType);

		Int32 SetReconnectPeriod(Int32 ReconnectPeriod);

		Int32 IsRemoteHostingEnabled();

		Int32 IsConnectionClosed();

		/// <summary>
		/// The value comes back through the ref parameter, while the Int32 return is separate from
		/// the string it delivers.
		/// </summary>
		Int32 GetConfigValue(String Name, ref String Value);
	}

	#endregion

	#region [3] Classes/Enumes [Full]

	/// <summary>
	/// Marshalled with the same BSTR and Pack = 1 conventions as the data structs, so COM clients
	/// can build it directly.
	/// </summary>
	[ComVisible(true)]
	[Guid("b83abc45-558a-46f4-8ef2-3e12ce0917d8")]
	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
	public struct OECConnectParams
	{
		[MarshalAs(UnmanagedType.BStr)]
		public string m_Server;
		public int m_numPort;
		[MarshalAs(UnmanagedType.BStr)]
		public string m_Login;
		[MarshalAs(UnmanagedType.BStr)]
		public string m_Password;
		public bool m_bAllowRemoting;
	}

	#endregion
}
