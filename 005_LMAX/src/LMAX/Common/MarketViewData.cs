/*
 * Holds the latest best bid and best ask for one instrument id. It can be built from the raw
 * struct or from nullable ticks, and the POD property turns it back into the raw struct. Update
 * overwrites one side in place from a real-time tick. Equality checks the id and both ticks, while
 * ordering and the entity ID use the instrument id only.
 */
using System;
using System.Globalization;

namespace LMAX.Common
{
    [Serializable]
    public sealed class MarketViewData : IEntity<MarketViewData>, ICloneable<MarketViewData>
    {
        /// <summary>
        /// The id is fixed for the lifetime of the object; the two ticks change through Update.
        /// Tick.Empty stands for a missing side.
        /// </summary>
        private readonly Int64 m_instr_id;
        private Tick m_best_bid;
        private Tick m_best_ask;

        public bool Equals(MarketViewData other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equality includes both ticks, but CompareTo uses only the id. Two views of the same
            // instrument can therefore compare as 0 yet not be equal.
            return m_instr_id == other.m_instr_id && m_best_ask.Equals(other.m_best_ask) && m_best_bid.Equals(other.m_best_bid);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is MarketViewData && Equals((MarketViewData)obj);
        }

        public override int GetHashCode()
        {
            // The hash includes the mutable ticks, so it changes after Update. An instance must
            // not be updated while it is a key in a hashed collection.
            unchecked
            {
                int result = m_instr_id.GetHashCode();
                result = (result * 397) ^ m_best_ask.GetHashCode();
                result = (result * 397) ^ m_best_bid.GetHashCode();
                return result;
            }
        }

        public static bool operator ==(MarketViewData left, MarketViewData right)
        {
            // The static object.Equals handles null on either side and otherwise calls the virtual
            // Equals above.
            return Equals(left, right);
        }

        public static bool operator !=(MarketViewData left, MarketViewData right)
        {
            return !Equals(left, right);
        }

        public MarketViewData(MarketViewDataRaw _data)
        {
            m_instr_id = _data.instr_id;
            m_best_bid = _data.best_bid;
            m_best_ask = _data.best_ask;
        }

        public Int64 SymbolID
        {
            get { return m_instr_id; }
        }

        public MarketViewData(Int64 m_instr_id, Tick? m_best_bid, Tick? m_best_ask)
        {
            this.m_instr_id = m_instr_id;
            // A null side is stored as Tick.Empty, so Bid and Ask turn it back into null.
            this.m_best_bid = m_best_bid.HasValue ? m_best_bid.Value : Tick.Empty;
            this.m_best_ask = m_best_ask.HasValue ? m_best_ask.Value : Tick.Empty;
        }

        public MarketViewDataRaw POD
        {
            // Rebuilds the raw struct each time it is read, passing missing sides on as
            // Tick.Empty.
            get { return new MarketViewDataRaw(m_instr_id, m_best_bid, m_best_ask); }
        }

        public Tick? Ask
        {
            get { return AsNullableTick(m_best_ask); }
        }

        private static Tick? AsNullableTick(Tick _src)
        {
            Tick? ret = null;
            if (_src.IsEmpty == false)
                ret = _src;
            return ret;
        }

        public Tick? Bid
        {
            get { return AsNullableTick(m_best_bid); }
        }

        public int CompareTo(MarketViewData other)
        {
            return m_instr_id.CompareTo(other.m_instr_id);
        }

        string IEntity<MarketViewData>.ID
        {
            get { return m_instr_id.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Goes through Bid and Ask: Empty becomes null and then Empty again, so the copy equals
        /// the original.
        /// </summary>
        public MarketViewData Clone()
        {
            return new MarketViewData(m_instr_id, Bid, Ask);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public MarketViewData Update(RTTick tick)
        {
            // The field is matched exactly: ASK replaces the ask and BID the bid. TRADE or BID_ASK
            // ticks change nothing. The same instance is changed and then returned.
            if (FieldType.ASK == tick.Data.Field)
            {
                m_best_ask = tick.Data;
            }

            if (FieldType.BID == tick.Data.Field)
            {
                m_best_bid = tick.Data;
            }

            return this;
        }

        public override string ToString()
        {
            return String.Format("{0}: bid-{1}, ask-{2}", m_instr_id, m_best_bid, m_best_ask);
        }
    }
}
