/*
 * Three calls about a filter's default: IsDefault takes a VARIANT and returns a bool,
 * SetCurrentAsDefault takes nothing, and ResetEmptyFilter2Default takes one bool. DispIds 2, 4 and
 * 5 leave gaps, so late-bound callers must use these exact ids.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("FEF9A2A0-4F77-454A-992B-BB90BB526D57")]
    [ComImport]
    public interface ITC_ListLikeFilter
    {
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool IsDefault([In] [MarshalAs(UnmanagedType.Struct)] object Val);

        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetCurrentAsDefault();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(5)]
        void ResetEmptyFilter2Default([In] bool _val);
    }
}
