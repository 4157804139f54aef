/*
 * Adds a helper that turns an instrument's current bar number into a zero-based index. Also
 * declares a depth-of-market entry that pairs a price with a size and compares by value.
 */
using System;

namespace PowerLanguage
{
    public static class IInstrumentExt
    {
        public static int CurrentBarAbsolute(this IInstrument _this)
        {
            // Current is treated as one-based: a Current of 1 gives index 0.
            return _this.FullSymbolData.Current - 1;
        }
    }

    public struct DOMPrice
    {
        public readonly double Price;
        public readonly double Size;

        public DOMPrice(double price, double size)
        {
            Price = price;
            Size = size;
        }

        public bool Equals(DOMPrice other)
        {
            return Price.Equals(other.Price) && Size.Equals(other.Size);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // Checks the exact runtime type, which for a struct gives the same result as an is
            // test.
            return obj.GetType() == typeof (DOMPrice) && Equals((DOMPrice) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Price.GetHashCode()*397) ^ Size.GetHashCode();
            }
        }

        public static bool operator ==(DOMPrice left, DOMPrice right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DOMPrice left, DOMPrice right)
        {
            return !left.Equals(right);
        }
    }
}
