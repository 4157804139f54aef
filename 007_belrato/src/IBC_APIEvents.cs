/*
 * Declares the callbacks for a real-time connection as a dual COM interface, plus one delegate
 * type per callback with matching parameters. Price updates arrive as BCRTData arrays and
 * symbol-list replies as BCContractData arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace belrato
{
	public delegate void OnConnectionReadyDelegate();
	public delegate void OnConnectionErrorDelegate();
	public delegate void OnConnectionLostDelegate();
	public delegate void OnDisconnectedDelegate();
	public delegate void OnErrorDelegate(string strError);
	public delegate void OnPriceChangedDelegate(BCRTData[] RTData);
	public delegate void OnSymbolListDelegate(string strSymbol, string strExchange, BCContractData[] ContrData);

	/// <summary>
	/// Dual interface, so COM clients can bind through the vtable or through IDispatch.
	/// </summary>
	[ComVisible(true), Guid("243431fd-38d1-4b4d-9e68-e6f58fe91eb7"), 
	 InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IBC_APIEvents : IDisposable
	{
		void OnConnectionReady();
		void OnConnectionError();
		void OnConnectionLost();
		void OnDisconnected();
		void OnError(String strError);
		void OnPriceChanged(BCRTData[] RTData);
		void OnSymbolList(String strSymbol, String strExchange, BCContractData[] ContrData);
	}
}
