/*
 * Sets up a trading context through write-only COM properties for a CProfile, an account string
 * and a symbol. PutSymbolEx takes a symbol together with a BSTR datafeed string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[Guid("7680D4F1-E661-4CC5-905C-5BB667149550")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ITC_TradingInfoContext
	{
		/// <summary>
		/// These properties have setters only, so values assigned here cannot be read back through
		/// this interface.
		/// </summary>
		[DispId(1)]
		CProfile Profile
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
		}

		[DispId(2)]
		string Account
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(3)]
		MTPA_MCSymbolInfo2 Symbol
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[param: In]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void PutSymbolEx([In] MTPA_MCSymbolInfo2 _val, [In] [MarshalAs(UnmanagedType.BStr)] string _datafeed);
	}
}
