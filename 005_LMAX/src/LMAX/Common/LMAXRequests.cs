/*
 * Defines the request objects and value types for LMAX market data. DomRequest is the base
 * request, naming an instrument. RTDataRequest adds a field, and HDataRequest adds a time range, a
 * resolution and a request id. StatusLine, DOMData, Tick and RTTick are built from an
 * OrderBookEvent or from a price point and hold snapshots of the book. HDataRequest.MakeRequest
 * turns a request into an LMAX API historic request. Bar turns a finished bar into the packed
 * SBar2 or SBarEx2 structs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Com.Lmax.Api.MarketData;
using IxteTo.ActiveObject;
using IxteTo.DataFeeds;
using Com.Lmax.Api.OrderBook;
using LMAX;
using Resolution = IxteTo.DataFeeds.Resolution;

// ReSharper disable once CheckNamespace
namespace LMAX.Common
{
    /// <summary>
    /// Base request that names one instrument. Clone is shallow through MemberwiseClone, so a copy
    /// shares the same Instrument object with the original.
    /// </summary>
    [Serializable]
    public class DomRequest : ICloneable<DomRequest>
    { 
        public Instrument Instrument { get; set; }

        public DomRequest(Instrument instrument) 
        { 
            this.Instrument = instrument; 
        }

        public DomRequest Clone()
        {
            return (DomRequest)this.MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format("Instrument: {0}", this.Instrument);
        }

        /// <summary>
        /// MemberwiseClone copies the runtime type, so a derived request cloned through this
        /// explicit member still comes back as a full copy of the derived object.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }

    [Serializable]
    public class StatusLineRequest : DomRequest
    {
        /// <summary>
        /// Adds no data of its own; only the distinct type sets a status-line subscription apart
        /// from a book subscription.
        /// </summary>
        public StatusLineRequest(Instrument instrument) : base(instrument) { }
    }

    /// <summary>
    /// Snapshot of the top of the book and the daily figures. Each decimal holds 0 when the event
    /// has no such value, so 0 means the value is absent, not a real price.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StatusLine
    {
        public readonly DateTime Time;

        public readonly Tick BestAsk;
        public readonly Tick BestBid;
        public readonly decimal Last;
        public readonly decimal PrevClose;
        public readonly decimal DailyHigh;
        public readonly decimal DailyLow;

        public StatusLine(OrderBookEvent bookEvent)
        {
            Time = bookEvent.Timestamp.Time_t2DateTime();

            // Only the first entry of each side is kept. An empty side gives Tick.Empty instead of
            // failing on First().
            BestBid = bookEvent.BidPrices.Empty() ? Tick.Empty : new Tick(FieldType.BID, bookEvent.BidPrices.First());
            BestAsk = bookEvent.AskPrices.Empty() ? Tick.Empty : new Tick(FieldType.ASK, bookEvent.AskPrices.First());
            
            // Each readonly field is first set to 0 so that it is definitely assigned in the
            // struct constructor, even when the event lacks that value.
            Last = 0;
            if (bookEvent.HasLastTradedPrice)
                Last = bookEvent.LastTradedPrice;
            
            PrevClose = 0;
            if (bookEvent.HasMarketClosePrice)
                PrevClose = bookEvent.MktClosePrice;
            
            DailyHigh = 0;
            if (bookEvent.HasDailyHighestTradedPrice)
                DailyHigh = bookEvent.DailyHighestTradedPrice;
            
            DailyLow = 0;
            if (bookEvent.HasDailyLowestTradedPrice)
                DailyLow = bookEvent.DailyLowestTradedPrice;
        }
    }

    /// <summary>
    /// Adds the side (bid, ask or trade) to the request. The new Clone hides the base one only to
    /// return the derived type; the copy is still shallow.
    /// </summary>
    [Serializable]
    public class RTDataRequest : DomRequest, ICloneable<RTDataRequest>
    {
        public FieldType Field { get; set; }

        public RTDataRequest(Instrument instrument, FieldType field) 
            : base(instrument)
        {
            Field = field;
        }

        public new RTDataRequest Clone()
        {
            return (RTDataRequest)this.MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format("{0}, Field: {1}", base.ToString(), Field);
        }
    }

    /// <summary>
    /// One price level: price, volume and side. The protobuf member numbers 1 to 3 identify the
    /// fields on the wire, so changing them would make already serialized ticks read differently.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [ProtoBuf.ProtoContract]  
    public struct Tick : IEquatable<Tick>
    {
        [ProtoBuf.ProtoMember(1)]
        public readonly double Price;

        [ProtoBuf.ProtoMember(2)]
        public readonly double Volume;

        [ProtoBuf.ProtoMember(3)]
        public readonly FieldType Field;

        /// <summary>
        /// Never assigned, so Empty is default(Tick): price 0, volume 0 and Field 0, which matches
        /// none of the named FieldType members. IsEmpty is true only when all three fields are
        /// zero.
        /// </summary>
        private static readonly Tick s_empty;
        public static Tick Empty { get { return s_empty; } }

        public bool IsEmpty { get { return this == Empty; } }

        /// <summary>
        /// The point's price and quantity are cast to double, which can lose precision on very long
        /// decimals.
        /// </summary>
        public Tick(FieldType field, PricePoint point)
            : this(field, (double)point.Price, (double)point.Quantity)
        {
        }

        public Tick(FieldType field, double price, double volume)
        {
            Field = field;
            Price = price;
            Volume = volume;
        }

        public bool Valid
        {
            // Both values must be strictly positive, so Tick.Empty and any zero-volume level are
            // invalid.
            get { return Price > 0 && Volume > 0; }
        }

        public override string ToString()
        {
            return string.Format("Price: {0}, Volume: {1}, Field: {2}", Price, Volume, Field);
        }

        public bool Equals(Tick obj)
        {
            // Price and volume are compared as exact doubles, with no tolerance. Object.Equals on
            // the enum boxes both values and then compares them by value.
            return (Object.Equals(obj.Field, Field))
                   && (obj.Price == Price)
                   && (obj.Volume == Volume);
        }

        public override bool Equals(object obj)
        {
            // Only a boxed Tick can match; any other type, or null, gives false.
            if (obj == null || obj.GetType() != typeof(Tick))
                return false;
            return Equals((Tick)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal ticks hash alike.
            // Unchecked lets the multiply by 397 wrap on overflow instead of throwing.
            unchecked
            {
                var result = Field.GetHashCode();
                result = (result * 397) ^ Price.GetHashCode();
                result = (result * 397) ^ Volume.GetHashCode();
                return result;
            }
        }

        public static bool operator ==(Tick left, Tick right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Tick left, Tick right)
        {
            return !left.Equals(right);
        }
    }

    /// <summary>
    /// A timestamped tick tagged with an instrument id. It implements IBarBase so it can be checked
    /// for validity in the same way as a Bar.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RTTick : IBarBase
    {
        public readonly Tick Data;
        public readonly DateTime TimeStamp;
        public readonly Int64   InstrumentID;

        public RTTick(FieldType field, PricePoint point, Int64 _time_stamp, Int64 instrumentID)
        {
            Data = new Tick(field, point);
            // The raw event timestamp is turned into a DateTime by Time_t2DateTime.
            TimeStamp = _time_stamp.Time_t2DateTime();
            InstrumentID = instrumentID;
        }

        public RTTick(FieldType field, Int64 _time_stamp, double price, double volume, Int64 instrumentID)
        {
            Data = new Tick(field, price, volume);
            TimeStamp = _time_stamp.Time_t2DateTime();
            InstrumentID = instrumentID;
        }

        public override string ToString()
        {
            return string.Format("Data: {0}, TimeStamp: {1}, InstrumentID: {2}", Data, TimeStamp, InstrumentID);
        }

        public DateTime Time
        {
            get { return TimeStamp; }
        }

        public bool Valid
        {
            get 
            {
                // The time must lie strictly between MinValue and MaxValue, so a default DateTime
                // fails. Only then does the tick's own price and volume check decide.
                if ( (DateTime.MinValue < Time) && (DateTime.MaxValue > Time) )
                    return Data.Valid; 
                return false;
            }
        }

        public STick2 AsSTick(bool _is_rt)
        {
            // Conversion is left to Utils.RTTick2STick; the flag is passed through to it
            // unchanged.
            return Utils.RTTick2STick(this, _is_rt);
        }
    }

    /// <summary>
    /// Full-depth snapshot of the book, serializable with protobuf. An instance made with the
    /// parameterless constructor has null Asks and Bids until they are filled.
    /// </summary>
    [Serializable]
    [ProtoBuf.ProtoContractAttribute]  
    public sealed class DOMData
    {
        [ProtoBuf.ProtoMember(1)]
        public Tick[]   Asks;

        [ProtoBuf.ProtoMember(2)]
        public Tick[]   Bids;

        /// <summary>
        /// Private but still serialized as member 3. It stays Tick.Empty when the event had no last
        /// trade, and Last turns that into null.
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        private Tick    m_last;

        [ProtoBuf.ProtoMember(4)] 
        public DateTime TimeStamp;

        public DOMData(OrderBookEvent bookEvent) 
        {
            Asks = bookEvent.AskPrices.ConvertAll
                (ppoint => new Tick(FieldType.ASK, ppoint)).ToArray();

            Bids = bookEvent.BidPrices.ConvertAll
                (ppoint => new Tick(FieldType.BID, ppoint)).ToArray();

            // The event gives only a price for the last trade, so volume is set to 1. This keeps
            // the tick Valid whenever the price is above 0.
            if (bookEvent.HasLastTradedPrice)
                m_last = new Tick(FieldType.TRADE, (double)bookEvent.LastTradedPrice, 1);

            TimeStamp = bookEvent.Timestamp.Time_t2DateTime();
        }

        public Tick? Last
        {
            get 
            {
                Tick? ret = null;
                if (!m_last.IsEmpty)
                    ret = m_last;
                return ret;
            }
        }

        public DOMData()
        {
        }

        /// <summary>
        /// Writes one line per tick; a null array gives an empty string.
        /// </summary>
        private static string Dump(IEnumerable<Tick> data)
        {
            if (data == null)
                return String.Empty;

            var sb = new System.Text.StringBuilder();
            foreach (Tick tic in data)
            {
                sb.AppendLine(tic.ToString());
            }
            return sb.ToString();
        }

        public int Depth
        {
            get 
            {
                // Both sides must be present: 5 asks with null Bids gives 0, not 5.
                if (Asks != null && Bids != null)
                    return Asks.Length + Bids.Length; 
                return 0;
            }
        }

        public override string ToString()
        {
            return String.Format("Asks: {0}, Bids: {1}, Last: {2}, TimeStamp: {3}",
                                 Dump(Asks), Dump(Bids), Last, TimeStamp);
        }
    }

    /// <summary>
    /// Request for historical data over [From, To] at a given resolution. It also serves as
    /// IRequestInfo for the code that consumes the results.
    /// </summary>
    [Serializable]
    public class HDataRequest : RTDataRequest, IRequestInfo
    {
        public HDataRequest(Instrument instrument, FieldType field,
            Resolution resolution, DateTime from, DateTime to, IxteTo.DataFeeds.Sessions _sessions, int mReqId)
            : base(instrument, field)
        {
            From = from; To = to; Resolution = resolution;  this.Sessions = _sessions;
            RequestID = mReqId;
        }

        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public Resolution Resolution { get; set; }
        /// <summary>
        /// Compares UTC calendar dates only. A To value at any hour of today, or on a later date,
        /// counts as now.
        /// </summary>
        public bool ToIsNow { get { return DateTime.UtcNow.Date <= To.Date; } }
        public int RequestID { get; private set; }
        public IxteTo.DataFeeds.Sessions Sessions { get; set; }

        public string Hash
        {
            // Built only from instrument, field and resolution, without From, To or RequestID.
            // Requests for different ranges of the same series therefore share one Hash.
            get { return string.Format("{0} Res: {1}", base.ToString(), this.Resolution); }
        }

        public bool IsTickRequest
        {
            get { return Resolution.eR_TICK == Resolution; }
        }

        public bool IsDaily
        {
            get { return !IsIntraday; }
        }

        public bool IsIntraday
        {
            get 
            {
                // Only tick, minute and day resolutions are handled. Hour or any other value
                // throws LMAXException, and so does IsDaily, which depends on this property.
                switch (Resolution)
                {
                    case Resolution.eR_TICK:
                        return true;

                    case Resolution.eR_MINUTE:
                        return true;

                    case Resolution.eR_DAY:
                        return false;

                    case Resolution.eR_HOUR:
                    default:
                        throw new LMAXException("unexpected resolution!");
                }
            }
        }

        public bool IsSubInterval(HDataRequest _other)
        {
           // True when this request's range contains the other's, bounds included. For example,
           // this [1st, 10th] and other [2nd, 5th] gives true; the reverse order gives false.
           return (From <= _other.From) && (To >= _other.To);
        }

        public Com.Lmax.Api.MarketData.IHistoricMarketDataRequest MakeRequest(Int64 _instruct_id)
        {
            // Tick requests go out as top-of-book requests, which take neither Field nor
            // Resolution. All other resolutions go out as aggregate requests with the resolution
            // and field converted by Utils. The instrument is sent by Instrument.MyID.
            if (IsTickRequest)
            {//options ignored
                return new TopOfBookHistoricMarketDataRequest(_instruct_id, Instrument.MyID, From, To, Com.Lmax.Api.MarketData.Format.Serializable);
            }

            return new AggregateHistoricMarketDataRequest(_instruct_id, Instrument.MyID, From, To,
                                                Utils.Resolution2Resolution(Resolution), Com.Lmax.Api.MarketData.Format.Serializable,
                                                Utils.FieldType2Option(Field));
        }

        public override string ToString()
        {
            return string.Format("{0}, [{1},{2}], Res: {3}, ReqID:{4}", base.ToString(), From, To, Resolution, RequestID);
        }

        public bool IntervalHit(DateTime time)
        {
            // Ticks and minute or daily bars use different range checks in Utils, so the
            // resolution decides which test applies to the time.
            if (IsTickRequest) 
                return Utils.IntervalHitForTicks(From, To, time);

            return Utils.IntervalHitForMinAndDays(From, To, time);
        }
    }

    /// <summary>
    /// One OHLC bar with volume and tick counts split into up, down and unchanged. The totals are
    /// computed from those parts, not stored.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Bar : IBarBase
    {
        public DateTime  TimeStamp      {get; set;}
        public double    Open           {get; set;}
        public double    High           {get; set;}
        public double    Low            {get; set;}
        public double    Close          {get; set;}
        public double    UpVolume       {get; set;}
        public double    DownVolume     {get; set;}
        public double    UnchangedVolume{get; set;}
        public double TotalVolume
        {
            get { return UpVolume + DownVolume + UnchangedVolume; }
        }
        public double    UpTicks        {get; set;}
        public double    DownTicks      {get; set;}
        public double    UnchangedTicks {get; set;}
        public double TotalTicks
        {
            get { return UpTicks + DownTicks + UnchangedTicks; }
        }

        public double    OpenInterest   { get; set; }

        public SBar2 AsSBar
        {
            get
            {
                // Counts are cast to UInt32, so fractions are dropped (12.7 ticks becomes 12) and
                // OpenInterest is not carried. The Status flags mark the bar as closed historical
                // data.
                var sbar = new SBar2
                    {
                        Ticks = TimeStamp.Ticks,
                        Open = Open,
                        High = High,
                        Low = Low,
                        Close = Close,
                        TotalTicks = (UInt32)TotalTicks,
                        UpTicks = (UInt32)UpTicks,
                        DownTicks = (UInt32)DownTicks,
                        UnchangedTicks = (UInt32)UnchangedTicks,
                        TotalVolume = (UInt32)TotalVolume,
                        UpVolume = (UInt32)UpVolume,
                        DownVolume = (UInt32)DownVolume,
                        UnchangedVolume = (UInt32)UnchangedVolume,
                        Status = (int)(BarStatus.eBS_BAR_CLOSE | BarStatus.eBS_BAR_TIME_WITH_MKS | BarStatus.eBS_HISTORICAL_DATA)
                    };

                return sbar;
            }
        }

        public SBarEx2 AsSBarEx
        {
            get
            {
                // Counts become float, which keeps about seven significant digits. Unlike AsSBar,
                // OpenInterest is carried.
                var sbar = new SBarEx2
                    {
                        Ticks = TimeStamp.Ticks,
                        Open = Open,
                        High = High,
                        Low = Low,
                        Close = Close,
                        TotalTicks = (float)TotalTicks,
                        UpTicks = (float)UpTicks,
                        DownTicks = (float)DownTicks,
                        UnchangedTicks = (float)UnchangedTicks,
                        TotalVolume = (float)TotalVolume,
                        UpVolume = (float)UpVolume,
                        DownVolume = (float)DownVolume,
                        UnchangedVolume = (float)UnchangedVolume,
                        OpenInterest = (float)OpenInterest,
                        Status = (int)(BarStatus.eBS_BAR_CLOSE | BarStatus.eBS_BAR_TIME_WITH_MKS | BarStatus.eBS_HISTORICAL_DATA)
                    };

                return sbar;
            }
        }

        public DateTime Time { get { return TimeStamp; } }

        public bool Valid
        {
            get
            {
                // The time must lie strictly inside the DateTime range, and all four prices must
                // be positive. Volumes and tick counts are not checked.
                return ((DateTime.MinValue < Time) && (DateTime.MaxValue > Time)) &&
                    0 < Open && 0 < High && 0 < Close && 0 < Low;
            }
        }

        public override string ToString()
        {
            return string.Format("TimeStamp: {0}, Open: {1}, High: {2}, Low: {3}, Close: {4}, UpVolume: {5}, DownVolume: {6}, UnchangedVolume: {7}, UpTicks: {8}, DownTicks: {9}, UnchangedTicks: {10}, OpenInterest: {11}",
                TimeStamp, Open, High, Low, Close, UpVolume, DownVolume, UnchangedVolume, UpTicks, DownTicks, UnchangedTicks, OpenInterest);
        }
    }
}
