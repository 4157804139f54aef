/*
 * Describes one price level of an ATM strategy, such as the profit target that
 * ITC_ATMStrategyTrailingsLegs returns. It has an offset and a price that can both be read and
 * written, an enabled switch, read-only active and executed flags, and the order action. Each
 * getter and setter pair shares a DispId, so IDispatch clients see one property per value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("6EA12090-E87D-4C36-AD6F-CB51ADBB6BBE")]
    [ComImport]
    public interface ITC_ATM_Level
    {
        [DispId(1)]
        ATM_Offset Offset
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            [DispId(1)]
            set;
        }

        /// <summary>
        /// Takes only the target EATM_OffsetType and returns nothing, so its effect can be seen
        /// only through later reads of Offset or Price.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(2)]
        void ConvertTo([In] EATM_OffsetType Val);

        /// <summary>
        /// Writing Price or Offset is a separate COM call each time, so setting both means two
        /// round trips with no way here to make them one step.
        /// </summary>
        [DispId(3)]
        double Price
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(3)]
            get;
            [DispId(3)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            set;
        }

        [DispId(4)]
        bool Enabled
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(4)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            [DispId(4)]
            set;
        }

        /// <summary>
        /// IsActive, IsExecuted and Action have getters only, so the level's state and action can
        /// be read but not set through this interface.
        /// </summary>
        [DispId(5)]
        bool IsActive
        {
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(6)]
        bool IsExecuted
        {
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(7)]
        MTPA_OrdrActn Action
        {
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
    }
}
