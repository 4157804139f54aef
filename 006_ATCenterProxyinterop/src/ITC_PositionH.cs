/*
 * Declares a COM dual interface over position history. SetHistoryInterval takes two VARIANT
 * bounds, PositionHistory returns a list, and the PositionItem indexer looks up one item by a
 * VARIANT argument.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[Guid("9B9C9DAD-A0FA-4447-A45A-39D6BCAAD753")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ITC_PositionH
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void SetHistoryInterval([In] [MarshalAs(UnmanagedType.Struct)] object from, [In] [MarshalAs(UnmanagedType.Struct)] object to);

		[DispId(2)]
		ITC_OpenPositionList PositionHistory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// IndexerName makes this indexer appear to COM and reflection as a property named
		/// PositionItem instead of Item.
		/// </summary>
		[IndexerName("PositionItem")]
		[DispId(3)]
		ITC_PositionItem this[[In] [MarshalAs(UnmanagedType.Struct)] object from]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
