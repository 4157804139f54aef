/*
 * Holds the read-only description of one tradable instrument: identity, names, contract size,
 * price grid, currency, expiry, trading sessions and exchange. It is built either from an LMAX API
 * instrument, where the price increment is split into a power-of-ten scale and a whole number of
 * ticks, or field by field through the long constructor, which Clone also uses. Equality, hashing
 * and ordering rest on the numeric id alone, and ID turns that id into the string key that
 * collections use. Futures show their root symbol as their name.
 */
using System;
using System.Globalization;
using System.Diagnostics.Contracts;
using Com.Lmax.Api.OrderBook;
using ProtoBuf;
using IxteTo;
using IxteTo.DataFeeds;
using IxteTo.ActiveObject;
namespace LMAX.Common
{
    [Serializable]
    public sealed class Instrument : IEntity<Instrument>
    {
        #region data

        private readonly long id;
        private readonly string name;
        private readonly string root;
        private readonly string currency;
        private readonly string asset_class;
        private readonly int min_move;
        private readonly decimal lot_size;
        private readonly decimal price_scale;
        private readonly DateTime? expiry;
        private readonly Sessions sessions;
        private readonly decimal big_point_value;
        private readonly string exchange;
        /// <summary>
        /// Shared instance from the parameterless constructor: id is 0, and the strings and
        /// sessions are null.
        /// </summary>
        private static readonly Instrument s_empty = new Instrument();
        #endregion

        #region ctor
        public Instrument()
        {
        }

        /// <summary>
        /// Builds an instrument that carries only an id, with empty strings, zero numbers and no
        /// expiry, sessions or exchange; that is enough for id-based equality and lookup.
        /// </summary>
        public Instrument(long id)
            : this(id, string.Empty, string.Empty, string.Empty, string.Empty,
            0, 0, 0, 0, null, null, null)
        {
        }

        public Instrument(Com.Lmax.Api.OrderBook.Instrument _init)
        {
            id = _init.Id;
            name = _init.Name;
            asset_class = _init.Underlying.AssetClass;
            lot_size = _init.Contract.ContractSize;
            // Splits the increment into price_scale, the largest power of ten that divides it
            // evenly, and min_move, the number of those units per increment. Example: 0.25 gives
            // Log10 ≈ -0.60, floor -1 and scale 0.1; 0.25 % 0.1 is 0.05, so the scale drops to
            // 0.01, which divides evenly, and min_move is 25. An increment of 0.00001 gives scale
            // 0.00001 and min_move 1.
            var increment = _init.OrderBook.PriceIncrement;
            var Log10 = Math.Log10((double)increment);
            price_scale = (decimal)Math.Pow(10, (int)Math.Floor(Log10));
            while (increment % price_scale != 0)
                price_scale /= 10;
            min_move = (int)(increment / price_scale);
            root = _init.Underlying.Symbol;
            currency = _init.Contract.Currency;
            expiry = _init.Calendar.ExpiryTime;
            sessions = new Sessions(_init.Calendar);

            // Must come after asset_class is set, because passing this lets ExchangeFromTimeZone
            // read IsForex, which derives from the asset class.
            exchange = ExchangeFromTimeZone(_init.Calendar, this);
            big_point_value = _init.Contract.UnitPrice;
        }

        /// <summary>
        /// Maps the calendar's zone name to an exchange code. London gives LMAXEX; New York gives
        /// FOREX for forex or cash instruments and NYMEX otherwise; any other zone falls back to
        /// FOREX.
        /// </summary>
        private static string ExchangeFromTimeZone(CalendarInfo calendar, Instrument instrument)
        {
            switch (calendar.TimeZone)
            {
                case "Europe/London":
                    return "LMAXEX";
                case "America/New_York":
                    return instrument.IsForex ? "FOREX" : "NYMEX";
            }
            return "FOREX";
        }

        public bool IsFutures
        {
            get { return SymbolCategory.eSC_FUTURE == Category; }
        }
        #endregion

        #region PROTOCTOR

        /// <summary>
        /// Takes every field as given, with no checks; Clone goes through this constructor.
        /// </summary>
        public Instrument(long id, string name, string root, string currency, string asset_class,
            int min_move, decimal lot_size, decimal price_scale, decimal big_point_value,
            DateTime? expiry, Sessions sessions, string exchange)
        {
            this.id = id;
            this.name = name;
            this.root = root;
            this.currency = currency;
            this.asset_class = asset_class;
            this.min_move = min_move;
            this.lot_size = lot_size;
            this.price_scale = price_scale;
            this.expiry = expiry;
            this.sessions = sessions;
            this.big_point_value = big_point_value;
            this.exchange = exchange;
        }
        #endregion

        #region properties

        public Sessions Sessions
        {
            get { return sessions; }
        }

        public DateTime? Expiry
        {
            get { return expiry; }
        }

        public long MyID
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Invariant-culture decimal text of the numeric id, so 4001 gives "4001" whatever the
        /// thread's culture is.
        /// </summary>
        public string ID
        {
            get
            {
                return MyID.ToString(CultureInfo.InvariantCulture);
            }
        }

        public SymbolCategory Category
        {
            get { return Utils.Asset2Category(Asset); }
        }

        /// <summary>
        /// Futures report their root symbol, and every other instrument reports its name.
        /// </summary>
        public string Name
        {
            get { return IsFutures ? root : PureName; }
        }

        public string PureName
        {
            get { return name; }
        }

        public string Asset
        {
            get { return asset_class; }
        }

        public decimal LotSize
        {
            get { return lot_size; }
        }

        public decimal PriceScale // for time price formatting
        {
            get { return price_scale; }
        }

        public int MinMove
        {
            get { return min_move; }
        }

        public static Instrument Empty
        {
            get { return s_empty; }
        }

        /// <summary>
        /// For futures whose root is longer than two characters, the last two characters are cut
        /// off, so "ABCD" becomes "AB"; other roots are returned whole.
        /// </summary>
        public string Root
        {
            get
            {
                if (IsFutures && root.Length > 2)
                    return root.Substring(0, root.Length - 2);
                return root;
            }
        }

        public string Currency
        {
            get { return currency; }
        }

        public decimal BigPointValue
        {
            get { return big_point_value; }
        }

        public string Exchange
        {
            get { return exchange; }
        }

        /// <summary>
        /// Only futures carry a description, which is the full instrument name; other instruments
        /// return an empty string.
        /// </summary>
        public string Description
        {
            get
            {
                if (IsFutures)
                    return PureName;
                return string.Empty;
            }
        }

        public bool IsForex
        {
            get
            {
                return (SymbolCategory.eSC_FOREX == Category) || (SymbolCategory.eSC_CASH == Category);
            }
        }

        #endregion

        #region IEquatable

        /// <summary>
        /// Two instruments are equal when their ids match, whatever the other fields hold.
        /// </summary>
        public bool Equals(Instrument obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.id == id;
        }

        #endregion

        #region IComparable

        /// <summary>
        /// Orders by id; a null argument throws NullReferenceException.
        /// </summary>
        public int CompareTo(Instrument other)
        {
            return id.CompareTo(other.id);
        }
        #endregion

        #region ICloneable

        /// <summary>
        /// Strings are shared because they are immutable, while Sessions gets its own copy so the
        /// clone does not share the trading-day list.
        /// </summary>
        public Instrument Clone()
        {
            return new Instrument(id, name, root, currency, asset_class,
                min_move, lot_size, price_scale, big_point_value, expiry, sessions == null ? null : sessions.Clone(), exchange);
        }

        #endregion

        #region Object

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(Instrument)) return false;
            return Equals((Instrument)obj);
        }

        /// <summary>
        /// нельзя сравнивать по ссылке, так кто можно упереться в маршалинг инструментов с разных стороны домена
        /// !!! правда в этом случае всё будет верно в пределах одного домена
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return id.GetHashCode();
            }
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// The static Equals handles null on either side before calling the overridden Equals, so
        /// comparing with null does not throw.
        /// </summary>
        public static bool operator ==(Instrument left, Instrument right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Instrument left, Instrument right)
        {
            return !Equals(left, right);
        }
        /// <summary>
        /// Uses Name, so futures appear under their root.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Id: {0}, Name: {1}, Asset: {2}, MinMove: {3}, LotSize: {4}, PriceScale: {5}, BPV: {6}",
                ID, Name, Asset, MinMove, LotSize, PriceScale, BigPointValue);
        }
        #endregion
    } // Instrument
}
