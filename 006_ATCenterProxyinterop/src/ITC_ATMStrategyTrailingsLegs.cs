/*
 * Declares a read-only COM view with two state flags, IsActive and IsExecuted, plus the
 * profit-target and stop-loss levels, each returned as a pointer to another COM object.
 * TypeLibType 4160 sets the dual and dispatchable flags, so callers may bind through the vtable or
 * late-bind through IDispatch using the DispIds shown.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("1703CB73-66B3-434A-84BA-C7FFC489411E")]
    [ComImport]
    public interface ITC_ATMStrategyTrailingsLegs
    {
        [DispId(1)]
        bool IsActive
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(2)]
        bool IsExecuted
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(3)]
        ITC_ATM_Level ProfitTargetLevel
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Typed as ITC_ATM_Level2, not ITC_ATM_Level like the profit target, so the two levels
        /// expose different members.
        /// </summary>
        [DispId(4)]
        ITC_ATM_Level2 StopLossLevel
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(4)]
            get;
        }
    }
}
