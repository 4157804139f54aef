/*
 * Exposes one position's figures through a read-only COM dual interface: integer and double profit
 * values, an average fill price, two currency strings returned as BSTR, and a Time value marshaled
 * as a VARIANT.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[Guid("0A7D3C45-BB98-4AE1-9B84-E7003A73724D")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ITC_PositionItem
	{
		[DispId(1)]
		int AutoMP
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			get;
		}

		[DispId(2)]
		int BrokerMP
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			get;
		}

		[DispId(3)]
		double AvgFillPrice
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			get;
		}

		[DispId(4)]
		double AutoOpenProfit
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			get;
		}

		[DispId(5)]
		double BrokerOpenProfit
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(5)]
			get;
		}

		[DispId(6)]
		double BrokerOpenProfitPercent
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(6)]
			get;
		}

		/// <summary>
		/// Unlike the other profit figures, BrokerOpenProfitPips is declared as an int, so it
		/// carries no fractional part.
		/// </summary>
		[DispId(7)]
		int BrokerOpenProfitPips
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(7)]
			get;
		}

		/// <summary>
		/// BSTR marshaling turns the returned COM string into a managed string.
		/// </summary>
		[DispId(8)]
		string CurrencyCode
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Time comes back as a boxed VARIANT rather than a typed value, so callers must check its
		/// runtime type before converting it.
		/// </summary>
		[DispId(9)]
		object Time
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(9)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[DispId(10)]
		double BrokerOpenProfitOriginal
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(10)]
			get;
		}

		[DispId(11)]
		string StrategyCurrency
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(11)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
}
