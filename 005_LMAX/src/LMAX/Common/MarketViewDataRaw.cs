/*
 * Fixed-layout value pairing an instrument id with its best bid and best ask ticks; Pack = 1 keeps
 * the fields in order with no padding between them.
 */
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;
using IxteTo.ActiveObject;

namespace LMAX.Common
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MarketViewDataRaw
    {
        public readonly long instr_id;
        public readonly Tick best_bid;
        public readonly Tick best_ask;

        public MarketViewDataRaw(long instr_id, Tick best_bid, Tick best_ask)
        {
            this.instr_id = instr_id;
            this.best_bid = best_bid;
            this.best_ask = best_ask;
        }
    } // MarketViewDataRaw
}
