/*
 * COM view of an ATM-attach command: an array of ATMs, the attached ATM, which can also be set,
 * and two opaque objects, ATMStorage and TargetObject.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("CE33F79F-5673-4B40-9A96-78B9740D85E2")]
    [ComImport]
    public interface ITC_AttachATMStrategyCommand
    {
        /// <summary>
        /// With no MarshalAs, the object[] return is marshaled from a SAFEARRAY of VARIANTs, so
        /// each element is a boxed value or COM object whose type must be checked.
        /// </summary>
        [DispId(1)]
        object[] ATMs
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(2)]
        object AttachedATM
        {
            // AttachedATM crosses as an IDispatch pointer in both directions, so any object
            // assigned here must support IDispatch.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.IDispatch)]
            [DispId(2)]
            set;
        }

        /// <summary>
        /// ATMStorage and TargetObject are raw IUnknown pointers; casting one to a specific
        /// interface queries the object and throws if that interface is not supported.
        /// </summary>
        [DispId(3)]
        object ATMStorage
        {
            [return: MarshalAs(UnmanagedType.IUnknown)]
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(4)]
        object TargetObject
        {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.IUnknown)]
            get;
        }
    }
}
