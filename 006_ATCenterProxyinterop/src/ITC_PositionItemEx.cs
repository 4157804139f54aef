/*
 * Bundles a position item with the commands that act on it. Item returns the underlying
 * ITC_PositionItem, two getters return close and reverse commands as CmdBase, and the Command
 * indexer returns a CmdBase selected by an ETM_Commands value.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[Guid("05711BE7-FDE5-47D2-BDC7-7FE090864839")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ITC_PositionItemEx
	{
		[DispId(1)]
		ITC_PositionItem Item
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(2)]
		CmdBase ClosePositionCommand
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(3)]
		CmdBase ReversePositionCommand
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// This indexer is exposed as a property named Command, and its enum argument is passed by
		/// value into the COM call.
		/// </summary>
		[IndexerName("Command")]
		[DispId(4)]
		CmdBase this[[In] ETM_Commands _id]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
