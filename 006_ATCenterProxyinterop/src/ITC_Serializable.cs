/*
 * Exposes an object's state as a byte array through one read-write COM property, so the whole
 * state can be read out or written in as bytes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[Guid("C750B523-A436-4F27-9F77-EA87A1925F15")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ITC_Serializable
	{
		[DispId(1)]
		byte[] State
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[param: In]
			set;
		}
	}
}
