/*
 * COM view of a date-interval filter with read-write int properties from and to, a setter-only
 * indexer named Interval that takes a DateTime key and assigns a DateTime, and IntervalGMT, which
 * returns two DateTime values through out parameters.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ATCenterProxy.interop
{
    [TypeLibType(4160)]
    [Guid("3B41B8E0-8410-4E2B-A5BA-768B014237B5")]
    [ComImport]
    public interface ITC_DateIntervalFilter
    {
        [DispId(1)]
        int from
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(1)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            [DispId(1)]
            set;
        }

        [DispId(2)]
        int to
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(2)]
            get;
            [param: In]
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// IndexerName makes the indexer appear to COM as a property named Interval; with only a
        /// setter, C# allows writes such as filter[a] = b but no reads.
        /// </summary>
        [IndexerName("Interval")]
        [DispId(3)]
        DateTime this[[In] DateTime _from]
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [DispId(3)]
            [param: In]
            set;
        }

        /// <summary>
        /// Both out values are written by the callee; each DateTime crosses COM as an OLE DATE that
        /// the marshaler converts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(4)]
        void IntervalGMT(out DateTime _from, out DateTime _to);
    }

}
