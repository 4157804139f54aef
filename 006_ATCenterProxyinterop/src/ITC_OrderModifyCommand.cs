/*
 * Describes a COM dual interface for changing an order. Read-only getters report the order's
 * original limit, stop and plain prices, its original quantity and its price step. The read-write
 * StopPrice, LimitPrice, Quantity and Price properties carry the new values. Callers reach each
 * member either through the vtable, in declaration order, or through IDispatch by its DispId.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[Guid("DCA6717F-7C45-46B4-9EF9-02620BCE3C58")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ITC_OrderModifyCommand
	{
		/// <summary>
		/// The DispIds here run 1,7,2,4,9,3,6,5,8 rather than in sequence. Keep both the
		/// declaration order and each DispId unchanged, because vtable calls follow the order and
		/// late-bound calls follow the ids.
		/// </summary>
		[DispId(1)]
		double OriginalLimitPrice
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			get;
		}

		[DispId(7)]
		double OriginalStopPrice
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(7)]
			get;
		}

		[DispId(2)]
		double PriceStep
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
		}

		[DispId(4)]
		int OriginalQuantity
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			get;
		}

		[DispId(9)]
		double OriginalPrice
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(9)]
			get;
		}

		[DispId(3)]
		double StopPrice
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[param: In]
			set;
		}

		[DispId(6)]
		double LimitPrice
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(6)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(6)]
			[param: In]
			set;
		}

		[DispId(5)]
		int Quantity
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(5)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(5)]
			[param: In]
			set;
		}

		[DispId(8)]
		double Price
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			[param: In]
			set;
		}
	}
}
