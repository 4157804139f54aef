/*
 * Exposes two parameterless void calls, Apply and ApplySync, with DispIds 10 and 12; because of
 * the gap, late-bound callers must use these exact ids rather than member positions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("A860F61A-792D-48D7-8E5E-94A459FCEE7C")]
    [ComImport]
    public interface ITC_AlertListFilter
    {
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Apply();

        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ApplySync();
    }
}
