/*
 * Declares a single-member COM dual interface whose OrderName getter returns the name as a
 * BSTR-marshaled string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[Guid("BB5E937B-B910-427A-BB25-4BDD97FD0A53")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ITC_StrategyOrder
	{
		[DispId(1)]
		string OrderName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
}
