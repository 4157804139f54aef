/*
 * Declares one parameterless void Execute call with DispId 3, so any inputs must reach the object
 * before Execute is called.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("73A7ECBE-E5E5-4514-B3F7-9DA85ED7533A")]
    [ComImport]
    public interface ITC_Command
    {
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Execute();
    }
}
