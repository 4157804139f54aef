/*
 * Declares a callback interface for trading-profile changes, plus one delegate per callback with
 * the same parameter list. The interface is IUnknown-based and has no DispIds, so its methods are
 * bound only by vtable slot. Their declaration order must therefore stay as it is.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation)]
	[Guid("2B5C3324-B03A-41E0-B6A9-658A667A9D7E")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ITC_TradingProfileDataChange
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnRealTime([In] double bid, [In] double ask);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnConnectionChanged([In] ETM_ConnectionChanged _new_state);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnEzirohtuaChanged([In] bool _val);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void OnSymbolMappingChanged();
	}

	/// <summary>
	/// ComVisible(false) hides these delegates from COM, so they serve managed code only.
	/// </summary>
	[ComVisible(false)]
	public delegate void ITC_TradingProfileDataChange_OnConnectionChangedEventHandler([In] ETM_ConnectionChanged _new_state);

	[ComVisible(false)]
	public delegate void ITC_TradingProfileDataChange_OnEzirohtuaChangedEventHandler([In] bool _val);

	[ComVisible(false)]
	public delegate void ITC_TradingProfileDataChange_OnRealTimeEventHandler([In] double bid, [In] double ask);

	[ComVisible(false)]
	public delegate void ITC_TradingProfileDataChange_OnSymbolMappingChangedEventHandler();
}
