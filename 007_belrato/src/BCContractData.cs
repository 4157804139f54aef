/*
 * Sequential COM-visible struct holding one contract's fields for unmanaged code, with strings
 * marshaled as BSTRs.
 */
using System;
using System.Runtime.InteropServices;

namespace belrato
{
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	[ComVisible(true), Guid("4dcde044-b3c2-4fc0-87a7-ea2f1d2d65e7")]
	public struct BCContractData
	{
		[MarshalAs(UnmanagedType.BStr)] public string m_Symbol;

		[MarshalAs(UnmanagedType.BStr)] public string m_ExchangeCode;

		[MarshalAs(UnmanagedType.BStr)] public string m_Description;

		/// <summary>
		/// I1 marshals this managed char as a single unmanaged byte, and m_BaseCode does the same.
		/// </summary>
		[MarshalAs(UnmanagedType.I1)] public char m_ExpMonth;

		[MarshalAs(UnmanagedType.I4)] public Int32 m_TickIncr;

		[MarshalAs(UnmanagedType.I1)] public char m_BaseCode;

		[MarshalAs(UnmanagedType.I4)] public Int32	m_UnitCode;

		public double	m_PointValue;

		public DateTime m_ExpDate;
	}
}
