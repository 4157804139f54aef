/*
 * Pairs a bar with an array of volume levels by price. PriceLevel holds one price with its up and
 * down volume and works out its total from them. BarPriceLevels bundles a Bar, an array of levels
 * and an integer index. Both are value types with field-by-field equality. Their hash multiplies
 * the running value by 397 and XORs in each field, so values that compare equal also hash the
 * same.
 */
using System;


namespace PowerLanguage
{
    public struct PriceLevel
    {
        public Double Price;
        public double UpVolume;
        public double DownVolume;

        public bool Equals(PriceLevel other)
        {
            return Price.Equals(other.Price) && UpVolume.Equals(other.UpVolume) && DownVolume.Equals(other.DownVolume);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is PriceLevel && Equals((PriceLevel) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Price.GetHashCode();
                hashCode = (hashCode*397) ^ UpVolume.GetHashCode();
                hashCode = (hashCode*397) ^ DownVolume.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(PriceLevel left, PriceLevel right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PriceLevel left, PriceLevel right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// The total is worked out on every read and not stored: up 3 and down 2 give 5. Equality
        /// and hashing leave it out because it follows from the two volumes.
        /// </summary>
        public double TotalVolume
        {
            get
            {
                return UpVolume + DownVolume;
            }
        }

        public override string ToString()
        {
            return string.Format("Price: {0}, UpVolume: {1}, DownVolume: {2}",Price, UpVolume, DownVolume);
        }
    }

    public struct BarPriceLevels
    {
        public BarPriceLevels(Bar bar, PriceLevel[] levels, int index) : this()
        {
            Bar = bar;
            Levels = levels;
            Index = index;
        }

        public bool Equals(BarPriceLevels other)
        {
            // Levels is compared with object.Equals, which for arrays is reference equality. Two
            // instances holding different arrays with the same contents are therefore not equal.
            // The hash uses the array's reference hash to match this.
            return Bar.Equals(other.Bar) && Equals(Levels, other.Levels) && Index == other.Index;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is BarPriceLevels && Equals((BarPriceLevels) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Bar.GetHashCode();
                hashCode = (hashCode*397) ^ (Levels != null ? Levels.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ Index;
                return hashCode;
            }
        }

        public static bool operator ==(BarPriceLevels left, BarPriceLevels right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BarPriceLevels left, BarPriceLevels right)
        {
            return !left.Equals(right);
        }

        public Bar Bar { get; set; }

        public PriceLevel[] Levels { get; set; }

        public int Index { get; set; }

        public DateTime Time
        {
            get { return Bar.Time; }
            // Bar is a struct property, so changing Time on the getter's result would only change
            // a copy. The setter copies the Bar, changes it and writes the whole value back.
            // TickID below works the same way.
            set { var newBar = Bar; newBar.Time = value; Bar = newBar; }
        }

        public uint TickID
        {
            get { return Bar.TickID; }
            set { var newBar = Bar; newBar.TickID = value; Bar = newBar; }
        }

        public override string ToString()
        {
            // Levels is formatted with the array's own ToString, which prints the array's type
            // name and not its elements.
            return string.Format("Bar: {0}, Levels: {1}, Index: {2}", Bar, Levels, Index);
        }


    }
}
