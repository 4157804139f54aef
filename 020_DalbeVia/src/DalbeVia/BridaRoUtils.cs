/*
 * Maps core data records field for field to the serializable types sent to clients; the service
 * passes these methods to Select when it converts lists.
 */
using System;

using SolneRex;

namespace DalbeVia
{
	public class BridaRoUtils
	{
		public HTick TickData2HTick(TickData tick)
		{
			return new DalbeVia.HTick(tick.Time, tick.Price, tick.Volume);
		}

		public HBar BarData2HBar(BarData bar)
		{
			// The bar's Price becomes the HBar's close.
			return new DalbeVia.HBar(bar.Time, bar.Open, bar.High, bar.Low, bar.Price, bar.Volume);
		}

		public Symbol SymbolData2Symbol(SymbolData symbol)
		{
			return new DalbeVia.Symbol(symbol.Name, symbol.Desc, symbol.Exch, symbol.Type);
		}

		public DOMLevel NativeLevel2DOMLevel(DOMlvl level)
		{
			return new DalbeVia.DOMLevel(level.Ask, level.Bid, level.AskVolume, level.BidVolume);
		}
	}
}
