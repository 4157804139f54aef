/*
 * Declares a COM dual interface with two argument-free methods, Apply and ApplySync, reached by
 * DispIds 10 and 12. Those ids must keep matching the type library for late-bound calls to
 * resolve.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	[Guid("E8C13C5F-4520-428B-949D-0ED93911AA2F")]
	public interface ITC_PositionListFilter
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		void Apply();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		void ApplySync();
	}
}
