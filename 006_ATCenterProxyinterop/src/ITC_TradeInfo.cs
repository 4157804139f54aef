/*
 * Gathers trading data behind one COM dual interface. Getters return collections for accounts,
 * strategy orders, logs, active ATMs and alerts, plus three separate ITC_OpenPositionList views
 * for strategy positions, open positions and position history. A DataSource indexer returns a raw
 * IUnknown for an ETM_DataSourceTypes value. Activate takes no argument, while ActivateEx and
 * ActivateExSync each take an ETM_DataSourceTypes value.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
	[ComImport]
	[Guid("418AE9C0-823A-4385-B84D-024F9204D0AB")]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ITC_TradeInfo
	{
		[DispId(1)]
		CAccountsColl Accounts
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(2)]
		COrdersColl StrategyOrders
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(3)]
		ITC_OpenPositionList StrategyPositions
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(4)]
		CLogsColl Log
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(5)]
		ITC_OpenPositionList OpenPositions
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(5)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(6)]
		CActiveATMsColl ActiveATMs
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(6)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(7)]
		ITC_OpenPositionList PositionsHistory
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(7)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(8)]
		CAlertsColl Alerts
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(8)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// The result is marshaled as IUnknown, so it is an untyped COM object that must be cast to
		/// a concrete interface before use.
		/// </summary>
		[IndexerName("DataSource")]
		[DispId(9)]
		object this[[In] ETM_DataSourceTypes _data_source]
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(9)]
			[return: MarshalAs(UnmanagedType.IUnknown)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(10)]
		void Activate();

		/// <summary>
		/// ActivateEx and ActivateExSync take the same argument, and in this declaration they
		/// differ only by name and DispId.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(11)]
		void ActivateEx([In] ETM_DataSourceTypes _data_sources);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(12)]
		void ActivateExSync([In] ETM_DataSourceTypes _data_sources);
	}
}
