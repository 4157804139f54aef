/*
 * Read-only COM view of one alert: its time, message text, price and source. Each getter is a call
 * into the native object, and the two strings come back as BSTRs converted to managed strings.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("8E0D443F-75C1-4B2D-A657-1F7547AC03D6")]
    [ComImport]
    public interface ITC_AlertItem
    {
        /// <summary>
        /// Time is a VARIANT, not a DateTime; when it holds a VT_DATE the marshaler hands back a
        /// boxed DateTime, otherwise test its type before casting.
        /// </summary>
        [DispId(1)]
        object Time
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(2)]
        string Message
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(2)]
            get;
        }

        [DispId(3)]
        double Price
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(4)]
        string Source
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(4)]
            get;
        }
    }
}
