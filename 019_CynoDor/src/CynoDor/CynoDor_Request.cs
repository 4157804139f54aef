/*
 * Plain request records for the data feed. RealTimeRequest carries a symbol's identity, an
 * optional depth-of-market request string, and an optional field and date window. HistoryRequest
 * adds bar resolution and session settings, while SearchRequest carries only a pattern. The
 * classes only hold data; the one computed value is HashString, which builds a key from the
 * description and the DOM request.
 */
using System;
using System.Diagnostics;                       // for trace functions
using System.Reflection;                        // for binary information
using System.Collections;                       // IEnumerator is here
using System.Threading;                         // for Thread class
using System.Runtime.InteropServices;           // for COM Visible
using System.Windows.Forms;                     // for thread != STA
using System.Collections.Specialized;           // for list dictionary
using System.IO;                                // for stream object
using System.Drawing;                           // icons
using System.ComponentModel;                    // icons
 
using IxteTo;
using IxteTo.Configuration;
using IxteTo.Logger;
using IxteTo.DataFeeds;
using IxteTo.Plugins;
using IxteTo.GuidsDefinitions;
using IxteTo.QuoteExtentions;
using IxteTo.Strings.Tokenizer;
using CynoDor.BridaRoServiceRef;
namespace CynoDor
{	
	#region RealTimeRequest
	public class RealTimeRequest 
	{
		public SymbolCategory Category = SymbolCategory.eSC_STOCK;
		public string Symbol = "";
		public string Description = "";
		public string Exchange = "";
		public int Id = 0;
		public Field Field = 0;
		public bool bAdvise = true;
		public DateTime From;
		public DateTime To;
		public bool bStatusLine = false;

		public string DomRequest = "";
		
		/// <summary>
		/// Base constructor; Field, From and To keep their defaults (zero and DateTime.MinValue)
		/// unless the other constructor sets them.
		/// </summary>
		public RealTimeRequest( int id, string symbol, string desc, SymbolCategory category, string exchange, string DOMReq) 
		{
			Category = category;
			Symbol = symbol;
			Description = desc;
			Exchange = exchange;			
			Id = id;
			DomRequest = DOMReq;
		}

		/// <summary>
		/// Chains to the base constructor with an empty DOM request, so HashString for these
		/// requests depends only on the description.
		/// </summary>
		public RealTimeRequest( int id, string symbol, string desc, SymbolCategory category, string exchange, Field claused_field, DateTime claused_from, DateTime claused_to) : this(id, symbol, desc, category, exchange, "")
		{
			Field = claused_field;
			From = claused_from;
			To = claused_to;
		}

		public string HashString() 
		{
			// Splits at the first ';' only: Description "ABC;1;2" with DomRequest "L2" gives
			// "ABCL2", and a description with no ';' is used whole.
			string[] toks = Description.Split(new char[] {';'}, 2);
			return toks[0] + DomRequest;
		}
	}
	#endregion
	
	#region HistoryRequest
	public class HistoryRequest : RealTimeRequest 
	{
		public Resolution Resolution;
		public int ResolutionSize;
		public string Sessions;
		public string SessionsTimeZoneInformation;

		/// <summary>
		/// Always tags the request as historical data by passing
		/// Field.InstrumentPropertyHistoricalData to the base constructor.
		/// </summary>
		public HistoryRequest( int id, string symbol, string desc, SymbolCategory category, string exchange, DateTime from, DateTime to, Resolution resolution, int resolutionsize, string sessions, string sessiontimezone) : base(id, symbol, desc, category, exchange, Field.InstrumentPropertyHistoricalData, from, to)
		{
			ResolutionSize = resolutionsize;
			Resolution = resolution;
			From = from;
			To = to;
			Sessions = sessions;
			SessionsTimeZoneInformation = sessiontimezone;
		}
	}
	#endregion
	
	#region SearchRequest
	public class SearchRequest 
	{
		public string m_pattern;
		public SearchRequest( string pattern ) 
		{
			m_pattern = pattern;
		}
	}

	#endregion
}
