/*
 * Controls a trading profile over COM. Connect and Disconnect take no arguments, and ShowSettings
 * receives a parent window handle as a ulong. AutoFitBrokerSymbol takes one MTPA_MCSymbolInfo2 and
 * returns another, plus a BSTR name, through out parameters.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[Guid("2C49F165-339B-4924-A05D-88D6C3015823")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ITC_TradingProfile
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		void Connect();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(6)]
		void Disconnect();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(7)]
		void ShowSettings([In] ulong ParentHWND);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(18)]
		void AutoFitBrokerSymbol([In] MTPA_MCSymbolInfo2 MCSymbol, out MTPA_MCSymbolInfo2 pBrokerSymbol, [MarshalAs(UnmanagedType.BStr)] out string BrokerSymbolName);
	}
}
