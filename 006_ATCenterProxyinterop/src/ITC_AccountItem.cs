/*
 * Read-only COM view of one trading account. Text fields come back as BSTRs. Figures such as
 * balance, equity, open P/L, margin and available-to-trade come back as VARIANTs. Two bool flags
 * are paired by name with Balance and Equity. Nothing can be written through it, and each property
 * read is a fresh call across the COM boundary, so repeated reads in a loop cost one call each.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("2825BBD0-E338-4AF7-9DFB-584FA63DFD03")]
    [ComImport]
    public interface ITC_AccountItem
    {
        /// <summary>
        /// BStr marshaling converts the returned BSTR to a managed string and frees the native
        /// copy, so the caller has nothing to release.
        /// </summary>
        [DispId(1)]
        string Profile
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(2)]
        string AccountName
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            get;
        }

        [DispId(3)]
        object Balance
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        [DispId(4)]
        object Equity
        {
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(5)]
        object OpenPL
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        /// <summary>
        /// Plain bool flags; MarginAsPrcnt below is a VARIANT like the other figures, not a flag,
        /// so it needs the same type check before use.
        /// </summary>
        [DispId(6)]
        bool BalanceInPrcnt
        {
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(7)]
        bool EquityInPrcnt
        {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(8)]
        object Margin
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(8)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        [DispId(9)]
        object MarginAsPrcnt
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(9)]
            get;
        }

        [DispId(10)]
        object AvailableToTrade
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(10)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
        }

        /// <summary>
        /// ExtAttributes is also a VARIANT, and this interface gives no shape for its content, so
        /// inspect its runtime type before using it.
        /// </summary>
        [DispId(11)]
        object ExtAttributes
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [DispId(11)]
            get;
        }

        /// <summary>
        /// Currency is read separately from the numeric VARIANTs; nothing in this interface
        /// attaches it to any one of them.
        /// </summary>
        [DispId(12)]
        string Currency
        {
            [DispId(12)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
    }
}
