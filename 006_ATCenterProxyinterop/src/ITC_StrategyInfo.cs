/*
 * Describes a strategy through a read-only COM dual interface. It offers strings for resolution,
 * broker, strategy name, workspace, symbol, broker symbol, account and currency, and integers for
 * the price scale code and chart id. It also offers doubles for price scale and step, a boolean
 * IsManual, and an ID returned as a VARIANT. Every string getter is marshaled as BSTR, and since
 * no member has a setter, values can only be read through this interface.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[Guid("2F53794E-A314-46C0-A27D-9EA40A369A4B")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ITC_StrategyInfo
	{
		[DispId(1)]
		string Resolution
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(2)]
		string BrokerName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(3)]
		string StrategyName
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(4)]
		string Workspace
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(5)]
		string Symbol
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(5)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// PriceScaleCode and PriceScale are separate getters, an int and a double, and nothing
		/// declared here converts one into the other.
		/// </summary>
		[DispId(6)]
		int PriceScaleCode
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(6)]
			get;
		}

		[DispId(7)]
		string Account
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(7)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(8)]
		int ChartID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			get;
		}

		/// <summary>
		/// ID is the only VARIANT in this interface, so its runtime type is not fixed by the
		/// declaration and callers must check it before use.
		/// </summary>
		[DispId(9)]
		object ID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(9)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[DispId(10)]
		bool IsManual
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(10)]
			get;
		}

		[DispId(11)]
		double PriceScale
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(11)]
			get;
		}

		[DispId(12)]
		double PriceStep
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(12)]
			get;
		}

		[DispId(13)]
		string BrokerSymbol
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(13)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(14)]
		string StrategyCurrency
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(14)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
}
