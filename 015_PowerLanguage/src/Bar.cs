using System;

namespace PowerLanguage
{
    public struct Bar : IEquatable<Bar>
    {
        public bool Equals(Bar other)
        {
            return EndOfSession.Equals(other.EndOfSession) && TickTradedSide == other.TickTradedSide && State == other.State && OpenInterest.Equals(other.OpenInterest) && TotalVolume.Equals(other.TotalVolume) && UnchangedVolume.Equals(other.UnchangedVolume) && DownVolume.Equals(other.DownVolume) && UpVolume.Equals(other.UpVolume) && Low.Equals(other.Low) && High.Equals(other.High) && Time.Equals(other.Time) && TickID == other.TickID && Open.Equals(other.Open) && Close.Equals(other.Close);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is Bar && Equals((Bar) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = EndOfSession.GetHashCode();
                hashCode = (hashCode*397) ^ TickTradedSide.GetHashCode();
                hashCode = (hashCode*397) ^ State.GetHashCode();
                hashCode = (hashCode*397) ^ OpenInterest.GetHashCode();
                hashCode = (hashCode*397) ^ TotalVolume.GetHashCode();
                hashCode = (hashCode*397) ^ UnchangedVolume.GetHashCode();
                hashCode = (hashCode*397) ^ DownVolume.GetHashCode();
                hashCode = (hashCode*397) ^ UpVolume.GetHashCode();
                hashCode = (hashCode*397) ^ Low.GetHashCode();
                hashCode = (hashCode*397) ^ High.GetHashCode();
                hashCode = (hashCode*397) ^ Time.GetHashCode();
                hashCode = (hashCode*397) ^ TickID.GetHashCode();
                hashCode = (hashCode*397) ^ Open.GetHashCode();
                hashCode = (hashCode*397) ^ Close.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(Bar left, Bar right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Bar left, Bar right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:PowerLanguage.Bar"/> structure.
        /// </summary>
        /// <param name="time">
        /// The time of the beginning of the bar.
        /// </param>
        /// <param name="open">
        /// The price at which the bar opened.
        /// </param>
        /// <param name="high">
        /// The highest price at which a trade occurred during the bar.
        /// </param>
        /// <param name="low">
        /// The lowest price at which a trade occurred during the bar.
        /// </param>
        /// <param name="close">
        /// The price at which the bar closed.
        /// </param>
        /// <param name="upVolume">
        /// The volume accumulated by a tick with an up trend during the bar.
        /// </param>
        /// <param name="downVolume">
        /// The volume accumulated by a tick with a down trend during the bar.
        /// </param>
        /// <param name="unchangedVolume">
        /// The volume accumulated by a tick with no trend during the bar.
        /// </param>
        /// <param name="totalVolume">
        /// The volume accumulated by a tick during the bar.
        /// </param>
        /// <param name="openInterest">
        /// The open interest accumulated by bar.
        /// </param>
        /// <param name="state">
        /// The bar's attribute, e.g. complete bar whcih represents the closed price level.
        /// </param>
        public Bar(DateTime time, Double open, Double high, Double low, Double close, float upVolume, float downVolume,
            float unchangedVolume, float totalVolume, float openInterest, 
            EBarState state, ETickTradedSide _side, bool _eos, UInt32 _tick_id) : this()
        {
            Time = time;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            UpVolume = upVolume;
            DownVolume = downVolume;
            UnchangedVolume = unchangedVolume;
            TotalVolume = totalVolume;
            OpenInterest = openInterest;
            State = state;
            TickTradedSide = _side;
            EndOfSession = _eos;
            TickID = _tick_id;
        }

        public DateTime Time { get; set; }

        public UInt32 TickID { get; set; }

        public Double Open { get; set; }

        public Double High { get; set; }

        public Double Low{ get; set; }

        public Double Close { get; set; }

        public float UpVolume { get; set; }

        public float DownVolume { get; set; }

        public float UnchangedVolume { get; set; }

        public float TotalVolume { get; set; }

        public float OpenInterest { get; set; }

        public EBarState State { get; set; }

        public ETickTradedSide TickTradedSide { get; set; }
        
        public bool EndOfSession { get; set; }

        public override string ToString()
        {
            return string.Format("EndOfSession: {0}, Time: {1}, TickID: {2}, Open: {3}, High: {4}, Low: {5}, Close: {6}, UpVolume: {7}, TotalVolume: {8}, OpenInterest: {9}, UnchangedVolume: {10}, DownVolume: {11}, State: {12}, TickTradedSide: {13}",
                 EndOfSession,Time, TickID, Open, High, Low, Close, UpVolume, TotalVolume, OpenInterest, UnchangedVolume, DownVolume, State, TickTradedSide);
        }
    }
}
