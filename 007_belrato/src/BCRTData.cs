/*
 * Sequential COM-visible struct holding one symbol's real-time quote, and OnPriceChanged receives
 * an array of these.
 */
using System;
using System.Runtime.InteropServices;

namespace belrato
{
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	[ComVisible(true), Guid("7b95b8c0-ddbd-4358-93d2-6d7ec0620861")]
	public struct BCRTData
	{
		[MarshalAs(UnmanagedType.BStr)] public string m_Symbol;
		
		public float				m_Last;
		public uint					m_LastVol;
		
		public float				m_Ask;
		public uint					m_AskVol;
		
		public float				m_Bid;
		public uint					m_BidVol;

		public float				m_Open;
		public float				m_High;
		public float				m_Low;
		public float				m_Prev;

		public uint					m_TotalVol;

		public DateTime				m_LastTime;

		/// <summary>
		/// With no MarshalAs, CharSet.Unicode marshals this char as two bytes, unlike the one-byte
		/// chars in BCContractData, and m_Element does likewise.
		/// </summary>
		public char					m_ExchangeCode;

		public DateTime				m_LastTimeLocal;
		
		public char					m_Element;
	}
}
