/*
 * Callback interface that the trading side invokes to report changes: auto-applied defaults being
 * added or removed, and new int values for symbol category, AA count and AA state. InterfaceType 1
 * makes it IUnknown-based with no DispIds, so a managed sink is reached only through the vtable
 * and must keep these five methods in this order.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [InterfaceType(1)]
    [TypeLibType(256)]
    [Guid("8DA8C74E-09B1-41B8-9DC8-009774FB90DD")]
    [ComImport]
    public interface ITC_ATMTradingDataChange
    {
        /// <summary>
        /// MarshalAs Struct turns the object parameter into a VARIANT, so the sink receives a boxed
        /// value whose runtime type it must test before casting.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnAutoAppliedAdd([In] [MarshalAs(UnmanagedType.Struct)] object _new_defaults);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnAutoAppliedRemoved([In] [MarshalAs(UnmanagedType.Struct)] object _new_defaults);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnSymbolCategoryChanged([In] int _new_val);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnAACountChanged([In] int _new_val);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnAAStateChanged([In] int _new_val);
    }
}
