// Stand-in for the ddfplus vendor API: history requests. BeginResponse() answers on a thread of its own with the
// records of the symbol between Start and End, generated from one price path per symbol (ticks every few seconds,
// minute bars, daily bars, weekends left out), in batches of BatchSize records, then DownloadComplete. Cancel()
// ends it with StreamAborted. A Server that is not a loopback name cannot be reached: the request then waits
// Timeout seconds (0: for ever) and ends with StreamClosedIdle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ddfplus.Historical.Client
{
    public enum RequestStatus { RedirectionRequested, LoginSuccessful, QuerySent, DownloadComplete, StreamClosedIdle, StreamAborted }
    public enum DownloadFormat { Binary }
    public enum SortOrder { Ascending, Descending }
    public enum BatchUnits { Records }
    public enum EODData { Daily, DailyNearest }

    public interface IRecord { DateTime Timestamp { get; } }
    public interface ITick : IRecord { float Price { get; } int Size { get; } }
    public interface IMinute : IRecord { float Open { get; } float High { get; } float Low { get; } float Close { get; } int Volume { get; } }
    public interface IEODRecord : IMinute { int OpenInterest { get; } }

    class Record : IEODRecord, ITick
    {
        public DateTime Timestamp { get; set; }
        public float Price { get; set; }
        public int Size { get; set; }
        public float Open { get; set; }
        public float High { get; set; }
        public float Low { get; set; }
        public float Close { get; set; }
        public int Volume { get; set; }
        public int OpenInterest { get; set; }
    }

    public class StatusChangeEventArgs : EventArgs
    {
        public StatusChangeEventArgs(RequestStatus state) { CurrentState = state; }
        public RequestStatus CurrentState { get; private set; }
    }

    public class NewRecordEventArgs : EventArgs
    {
        public NewRecordEventArgs(List<IRecord> records) { Records = records; }
        public List<IRecord> Records { get; private set; }
    }

    public abstract class Request
    {
        public delegate void StatusChangeEventHandler(object sender, StatusChangeEventArgs e);
        public delegate void NewRecordEventHandler(object sender, NewRecordEventArgs e);
        public event StatusChangeEventHandler StatusChange;
        public event NewRecordEventHandler NewRecord;

        public string Symbol = "";
        public string Username;
        public string Password;
        public string Server;
        public int Timeout;
        public DateTime Start;
        public DateTime End;
        public DownloadFormat DownloadFormat;
        public int ServerBufferSize;
        public bool GZip;
        public bool Deflate;
        public int MaxRecords;
        public SortOrder SortOrder;
        public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();
        public BatchUnits BatchUnits;
        public int BatchSize;

        readonly object sync = new object();
        readonly ManualResetEvent cancelled = new ManualResetEvent(false);
        bool ended;

        protected abstract IEnumerable<IRecord> Generate();

        public void BeginResponse()
        {
            new Thread(Respond) { IsBackground = true }.Start();
        }

        public void Cancel()
        {
            lock (sync)
            {
                cancelled.Set();
                Finish(RequestStatus.StreamAborted);
            }
        }

        void Respond()
        {
            if (cancelled.WaitOne(20))
                return;
            if (!string.IsNullOrEmpty(Server) && Server != "127.0.0.1" && Server != "localhost")
            {
                cancelled.WaitOne(Timeout > 0 ? Timeout * 1000 : System.Threading.Timeout.Infinite);
                lock (sync)
                    Finish(RequestStatus.StreamClosedIdle);
                return;
            }
            if (string.IsNullOrEmpty(Server) && !Raise(RequestStatus.RedirectionRequested))
                return;
            if (!Raise(RequestStatus.LoginSuccessful) || !Raise(RequestStatus.QuerySent))
                return;
            IEnumerable<IRecord> records = Generate();
            if (MaxRecords > 0)
                records = records.Take(MaxRecords);
            if (SortOrder == SortOrder.Descending)
                records = records.Reverse();
            var batch = new List<IRecord>();
            foreach (IRecord r in records.Concat(new IRecord[] { null }))
            {
                if (r != null)
                    batch.Add(r);
                if (batch.Count > 0 && (r == null || batch.Count == BatchSize))
                {
                    lock (sync)
                    {
                        if (ended)
                            return;
                        NewRecordEventHandler handler = NewRecord;
                        if (handler != null)
                            handler(this, new NewRecordEventArgs(batch));
                    }
                    batch = new List<IRecord>();
                }
            }
            lock (sync)
                Finish(RequestStatus.DownloadComplete);
        }

        bool Raise(RequestStatus state)
        {
            lock (sync)
            {
                if (ended)
                    return false;
                StatusChangeEventHandler handler = StatusChange;
                if (handler != null)
                    handler(this, new StatusChangeEventArgs(state));
                return true;
            }
        }

        void Finish(RequestStatus state)
        {
            if (!ended && Raise(state))
                ended = true;
        }

        internal float PriceAt(DateTime t)
        {
            return ddfplus.Market.PriceAt(Symbol, t);
        }

        internal Random NewRandom()
        {
            return new Random(unchecked((int)ddfplus.Market.BasePrice(Symbol) * 7919 + Start.GetHashCode()));
        }

        internal static DateTime SkipWeekend(DateTime t)
        {
            while (t.DayOfWeek == DayOfWeek.Saturday || t.DayOfWeek == DayOfWeek.Sunday)
                t = t.Date.AddDays(1);
            return t;
        }

        internal IEnumerable<IRecord> Bars(DateTime from, DateTime to, TimeSpan step)
        {
            Random random = NewRandom();
            float tick = ddfplus.Market.TickSize(Symbol);
            for (DateTime t = SkipWeekend(from); t <= to; t = SkipWeekend(t + step))
            {
                float open = PriceAt(t), close = PriceAt(t + step - TimeSpan.FromSeconds(1));
                yield return new Record
                {
                    Timestamp = t, Open = open, Close = close,
                    High = Math.Max(open, close) + random.Next(0, 4) * tick, Low = Math.Min(open, close) - random.Next(0, 4) * tick,
                    Volume = random.Next(1, 500) * (step.TotalDays >= 1 ? 1000 : 1), OpenInterest = random.Next(10000, 200000)
                };
            }
        }
    }

    public class TickRequest : Request
    {
        public string SessionFilter = "";

        protected override IEnumerable<IRecord> Generate()
        {
            Random random = NewRandom();
            float tick = ddfplus.Market.TickSize(Symbol);
            for (DateTime t = SkipWeekend(Start); t <= End; t = SkipWeekend(t.AddSeconds(random.Next(2, 30))))
                yield return new Record { Timestamp = t, Price = PriceAt(t) + random.Next(-1, 2) * tick, Size = random.Next(1, 20) };
        }
    }

    public class MinuteRequest : Request
    {
        public int Interval = 1;

        protected override IEnumerable<IRecord> Generate()
        {
            DateTime from = Start.AddTicks(-(Start.Ticks % TimeSpan.TicksPerMinute));
            return Bars(from < Start ? from.AddMinutes(1) : from, End, TimeSpan.FromMinutes(Math.Max(Interval, 1)));
        }
    }

    public class NearbyMinuteRequest : MinuteRequest
    {
    }

    public class LatestMinutesRequest : Request
    {
        protected override IEnumerable<IRecord> Generate()
        {
            DateTime now = DateTime.Now;
            return Bars(now.Date.AddHours(now.Hour), now, TimeSpan.FromMinutes(1));
        }
    }

    public class EODRequest : Request
    {
        public readonly EODData Data;

        public EODRequest(EODData data)
        {
            Data = data;
        }

        protected override IEnumerable<IRecord> Generate()
        {
            return Bars(Start.Date, End, TimeSpan.FromDays(1));
        }
    }
}
