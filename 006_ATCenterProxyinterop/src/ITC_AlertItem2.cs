/*
 * Second read-only alert view under its own GUID, adding the symbol and resolution as BSTR strings
 * and a PriceScaleCode integer. A caller holding an ITC_AlertItem reaches it by casting, which
 * queries the COM object and throws InvalidCastException if the object lacks it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("5CD95601-2146-4C17-AEE7-ACCD07A0F883")]
    [ComImport]
    public interface ITC_AlertItem2
    {
        [DispId(1)]
        string Symbol
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(1)]
            get;
        }

        [DispId(2)]
        string Resolution
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// A raw int; this interface offers no conversion from the code to a numeric scale.
        /// </summary>
        [DispId(3)]
        int PriceScaleCode
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(3)]
            get;
        }
    }
}
