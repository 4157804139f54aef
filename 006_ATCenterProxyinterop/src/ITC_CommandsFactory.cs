/*
 * Creates command objects: CreateCommand takes an ETM_Commands id and a context passed as a
 * VARIANT, and returns the new command as a CmdBase interface pointer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("48191227-53DA-40B5-803C-AD744E8118AB")]
    [ComImport]
    public interface ITC_CommandsFactory
    {
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        CmdBase CreateCommand([In] ETM_Commands _id, [In] [MarshalAs(UnmanagedType.Struct)] object _context);
    }
}
