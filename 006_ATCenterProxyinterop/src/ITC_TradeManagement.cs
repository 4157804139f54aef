/*
 * Declares COM dual methods for trade control. TurnATOff takes a trader id, options and a BSTR
 * reason, and TurnATOffByProfile takes a CProfile with options. LockPosition takes a VARIANT
 * position and an int _lock_ms, and EnsureProfilesConnected takes no arguments.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[Guid("B7FD2401-625A-4551-A662-CA39A7DDA054")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ITC_TradeManagement
	{
		/// <summary>
		/// DispId 2 is skipped. Keep the existing ids, because late-bound callers resolve members
		/// by them.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void TurnATOff([In] int _trader_id, [In] ETM_TurnATOptions options, [In] [MarshalAs(UnmanagedType.BStr)] string reason);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void TurnATOffByProfile([In] [MarshalAs(UnmanagedType.Interface)] CProfile _profile, [In] ETM_TurnATOptions options);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void LockPosition([In] [MarshalAs(UnmanagedType.Struct)] object _pos, [In] int _lock_ms);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(5)]
		void EnsureProfilesConnected();
	}
}
