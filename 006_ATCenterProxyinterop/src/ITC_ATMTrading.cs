/*
 * Declares the COM calls that pass trading work to the native object: placing an order given as an
 * MTPA_SOrder3 value, placing an ATM strategy item, attaching one to an existing order or to the
 * position, and OnATMPlaced, which also receives a strategy item. Every method returns void, so a
 * failure can only surface as an exception the runtime raises from a failing HRESULT.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [ComImport]
    [Guid("D272E69A-8BF3-4F7B-842F-CE24A14728DC")]
    public interface ITC_ATMTrading
    {
        /// <summary>
        /// In a ComImport interface the declaration order fixes the vtable slots, so moving or
        /// inserting a method here misroutes early-bound calls even though the DispIds stay the
        /// same.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void PlaceOrder([In] MTPA_SOrder3 _order);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void PlaceATM([In] [MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _atm);

        /// <summary>
        /// Takes the order item first and the strategy item second, while AttachATM2Position below
        /// takes only the strategy item.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(3)]
        void AttachATM2Order([In] [MarshalAs(UnmanagedType.Interface)] ITC_OrderItem _order, [In] [MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _atm);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(4)]
        void AttachATM2Position([In] [MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _atm);

        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnATMPlaced([In] [MarshalAs(UnmanagedType.Interface)] ITC_ATMStrategyItem _atm);
    }
}
