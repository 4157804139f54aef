/*
 * Declares one parameterless Clear call, DispId 1, that a COM object can offer; nothing here says
 * what gets cleared.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("69A75369-0F7E-4CD7-998F-AAF3D3FB1CE8")]
    [ComImport]
    public interface ITC_Clearable
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Clear();
    }
}
