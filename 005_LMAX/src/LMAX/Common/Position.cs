/*
 * Tracks one account's holding in one instrument: the market position MP in lots, the average
 * price and an optional open profit and loss. OnRT recomputes open P&L from a new bid or ask and
 * reports whether it changed. Merge folds a newer report for the same instrument and account into
 * this object. ID joins the instrument ID and the account id to form the collection key, while
 * equality compares every field.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using IxteTo.ActiveObject;

namespace LMAX.Common
{
    [Serializable]
    public sealed class Position : IEntity<Position>
    {
        private readonly Instrument m_instrument;
        private readonly long m_account_id;
        private decimal m_mp;
        private double m_avg_price;
        private double? m_open_pl;

        public long InstrumentID
        {
            get { return m_instrument.MyID; }
        }

        public Instrument Instrument
        {
            get { return m_instrument; }
        }

        public decimal MP
        {
            get { return m_mp; }
            set { m_mp = value; }
        }

        /// <summary>
        /// MP is in lots, and multiplying by the instrument's LotSize gives contracts; MP 3 with
        /// LotSize 10000 gives 30000.
        /// </summary>
        public decimal MP_Contracts
        {
            get { return MP * m_instrument.LotSize; }
        }

        public double AvgPrice
        {
            get { return m_avg_price; }
        }

        public double? OpenPL
        {
            get { return m_open_pl; }
        }

        public long AccountID
        {
            get { return m_account_id; }
        }

        /// <summary>
        /// Leaves the instrument null, so ID, InstrumentID and MP_Contracts throw
        /// NullReferenceException on such an object.
        /// </summary>
        public Position()
        {
        }

        public Position(Instrument _instrument, long m_account_id, decimal m_mp, double m_avg_price,
                        double? m_open_pl)
        {
            m_instrument = _instrument;
            this.m_account_id = m_account_id;
            this.m_mp = m_mp;
            this.m_avg_price = m_avg_price;
            this.m_open_pl = m_open_pl;
        }

        public int CompareTo(Position other)
        {
            return ID.CompareTo(other.ID);
        }

        /// <summary>
        /// The instrument ID text followed directly by the account id; instrument 12 and account
        /// 345 give "12345".
        /// </summary>
        public string ID
        {
            get { return m_instrument.ID + m_account_id; }
        }

        public bool IsFlat
        {
            get { return 0 == MP; }
        }

        public Position Clone()
        {
            return new Position(m_instrument, m_account_id, MP, AvgPrice, OpenPL);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// A long position (MP &gt; 0) is valued at the bid and a short one at the ask, with open
        /// P&amp;L = (mark − AvgPrice) × BigPointValue × MP. Example: MP 2, AvgPrice 1.1000, bid
        /// 1.1010 and BigPointValue 100000 give 0.0010 × 200000, about 200. Returns true only when
        /// that value differs from the previous one; a flat position or a missing quote changes
        /// nothing and returns false.
        /// </summary>
        public bool OnRT(double? m_bid, double? m_ask)
        {
            if (IsFlat) return false;

            double ? old_open_pl = OpenPL;

            double? mark = 0 < MP ? m_bid : m_ask;

            if (mark.HasValue)
            {
                m_open_pl = (mark.Value - AvgPrice) * (double) (m_instrument.BigPointValue*MP);
                double? nv = OpenPL;
            
                return old_open_pl != nv;
            }

            return false;
        }

        /// <summary>
        /// Overwrites this object's MP and average price with the incoming values, and keeps the
        /// current open P&amp;L when the incoming one is missing. The asserts check that instrument
        /// and account match. Returns this object, not a copy.
        /// </summary>
        public Position Merge(Position entity)
        {
            Trace.Assert(entity.Instrument==Instrument);
            Trace.Assert(entity.AccountID==AccountID);

            MP = entity.MP;
            m_avg_price = entity.AvgPrice;
            
            if (entity.OpenPL.HasValue)
                m_open_pl = entity.OpenPL;

            return this;
        }


        /// <summary>
        /// Compares every field, including the mutable MP and open P&amp;L, so two objects with the
        /// same ID can be unequal.
        /// </summary>
        public bool Equals(Position obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.m_account_id == m_account_id && obj.AvgPrice == AvgPrice && 
                Equals(obj.m_instrument, m_instrument) && obj.MP == MP && obj.OpenPL.Equals(OpenPL);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (Position)) return false;
            return Equals((Position) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = m_account_id.GetHashCode();
                result = (result*397) ^ AvgPrice.GetHashCode();
                result = (result*397) ^ (m_instrument != null ? m_instrument.GetHashCode() : 0);
                // MP enters the hash truncated to an int.
                result = (result*397) ^ (int) MP;
                result = (result*397) ^ (OpenPL.HasValue ? OpenPL.Value.GetHashCode() : 0);
                return result;
            }
        }

        public static bool operator ==(Position left, Position right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Position left, Position right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return string.Format("Instrument: {0}, account_id: {1}, mp: {2}, avg_price: {3}, open_pl: {4}",
                                 m_instrument, m_account_id, MP, AvgPrice, OpenPL);
        }
    } // class Position
}
