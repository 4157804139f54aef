/*
 * Exposes one int value, TogglePause, as explicit get_ and set_ methods. Both are marked
 * SpecialName and share DispId 3, so IDispatch treats them as the getter and putter of a single
 * property. The setter takes its argument by reference, so C# callers must pass a variable, not a
 * literal.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("BC0AF591-7440-42BF-9EB3-DC9779CA1205")]
    [ComImport]
    public interface ITC_ATMTradingContext
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName]
        [DispId(3)]
        int get_TogglePause();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [SpecialName]
        [DispId(3)]
        void set_TogglePause([In] ref int _val);
    }
}
