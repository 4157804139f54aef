/*
 * Read-only view of the stop-loss level that ITC_ATMStrategyTrailingsLegs returns: two flags,
 * IsReal and HaveContent, plus two order members of different kinds, PotentialOrder as an
 * MTPA_SOrder3 value and RealOrder as an ITC_OrderItemEx interface pointer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("0CD2DD92-CEA9-4D4F-93EF-58A4724F5E1C")]
    [ComImport]
    public interface ITC_ATM_Level2
    {
        [DispId(1)]
        bool IsReal
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(2)]
        MTPA_SOrder3 PotentialOrder
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Only RealOrder is marshaled as an interface, so it refers to a live COM object, while
        /// PotentialOrder comes back as a value.
        /// </summary>
        [DispId(3)]
        ITC_OrderItemEx RealOrder
        {
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(4)]
        bool HaveContent
        {
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
    }
}
