using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxteTo;
using IxteTo.DataFeeds;
using CynoDor.BridaRoServiceRef;

// the SDK namespaces that 019's files import and take no type from
namespace IxteTo.Configuration { }
namespace IxteTo.Logger { }
namespace IxteTo.Plugins { }
namespace IxteTo.QuoteExtentions { }
namespace IxteTo.Strings.Tokenizer { }

namespace CynoDor
{
	#region Logger
	public class Logger
	{
		private string m_name;

		public Logger(string name)
		{
			m_name = name;
		}

		public void LogText(string text)
		{
			Trace.TraceInformation("{0}: {1}", m_name, text);
		}
	}
	#endregion

	#region Output queue items
	public class RealTimeData
	{
		public string m_symbol_hash;
		public STick m_tickData;
		public Field m_field;

		public RealTimeData(string symbol_hash, STick tick, Field field)
		{
			m_symbol_hash = symbol_hash;
			m_tickData = tick;
			m_field = field;
		}
	}

	public class HistoryTickData
	{
		public int m_reqID;
		public List<HTick> m_ticks;

		public HistoryTickData(int reqID, List<HTick> ticks)
		{
			m_reqID = reqID;
			m_ticks = ticks;
		}
	}

	public class HistoryBarData
	{
		public int m_reqID;
		public List<HBar> m_bars;

		public HistoryBarData(int reqID, List<HBar> bars)
		{
			m_reqID = reqID;
			m_bars = bars;
		}
	}

	public class SymbolsData
	{
		public string m_pattern;
		public Symbol[] m_symbols;

		public SymbolsData(string pattern, Symbol[] symbols)
		{
			m_pattern = pattern;
			m_symbols = symbols;
		}
	}

	public class DOMDataEx
	{
		public int ID;
		public DOMData Data;

		public DOMDataEx(int id, DOMData data)
		{
			ID = id;
			Data = data;
		}
	}
	#endregion

	#region Converters
	public static class Converters
	{
		private const int HistoryStatus = (int)(BarStatus.eBS_HISTORICAL_DATA | BarStatus.eBS_BAR_CLOSE);

		public static STick HTick2STick(HTick tick)
		{
			STick st = new STick();
			Utils.DateTime2JulianDate(tick.Time, out st.Date, out st.Time);
			st.Price = tick.Price;
			st.Volume = tick.Volume;
			st.Status = HistoryStatus;
			return st;
		}

		public static SBarEx HBar2SBarEx(HBar bar)
		{
			SBarEx sb = new SBarEx();
			Utils.DateTime2JulianDate(bar.Time, out sb.Date, out sb.Time);
			sb.Open = bar.Open;
			sb.High = bar.High;
			sb.Low = bar.Low;
			sb.Close = bar.Close;
			sb.TotalVolume = bar.Volume;
			sb.Status = HistoryStatus;
			return sb;
		}

		public static SBar HBar2SBar(HBar bar)
		{
			SBar sb = new SBar();
			Utils.DateTime2JulianDate(bar.Time, out sb.Date, out sb.Time);
			sb.Open = bar.Open;
			sb.High = bar.High;
			sb.Low = bar.Low;
			sb.Close = bar.Close;
			sb.TotalVolume = bar.Volume;
			sb.Status = HistoryStatus;
			return sb;
		}
	}
	#endregion
}
