/*
 * Gives chart drawings (text, trend lines and arrows) a shared base that caches one wrapper object
 * per integer ID, returns the same wrapper on repeat lookups, and disposes them all together.
 * DrawingsList turns a derived class's GetFirst/GetNext pair into a lazy sequence. TextCreator,
 * TrendLineCreator and ArrowCreator connect that sequence and their own abstract Create overloads
 * to the public container interfaces. They also supply the two-argument Create by passing
 * onSameSubchart as false. The remaining interfaces and enums are contracts only: series read by
 * bars-ago offset, instrument and session data, orders, positions, performance figures, output,
 * alerts and custom chart painting.
 */
using ATCenterProxy.interop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace PowerLanguage
{
    /// <summary>
    /// Owns the wrappers it caches: every object returned by get_from_cache stays in m_cache until
    /// clear_cache or Dispose, and only Dispose calls Dispose on them. T must be both a drawing and
    /// disposable so that the container can release it.
    /// </summary>
    public abstract class DrawingsContainer<T> : IDisposable where T : IDrawObject, IDisposable
    {
        protected DrawingsContainer()
        {
        }
        /// <summary>
        /// Drops every cached wrapper without calling Dispose on any of them, so the next
        /// get_from_cache for any ID goes back to the factory and yields a new instance.
        /// </summary>
        protected void clear_cache()
        {
            this.m_cache.Clear();
        }
        /// <summary>
        /// Returns the one cached wrapper for an ID and builds it through the factory only on a
        /// miss. Example: get_from_cache(7, f) on an empty cache calls f.Create(7) and stores the
        /// result; a later get_from_cache(7, g) returns that same instance and never calls g. While
        /// the entry lives, callers can compare wrappers by reference.
        /// </summary>
        protected T get_from_cache(int id, DrawingsContainer<T>.IDrawingCreator factory)
        {
            T result;
            // A single dictionary lookup both tests for the ID and fetches the wrapper.
            if (this.m_cache.TryGetValue(id, out result))
            {
                return result;
            }
            result = factory.Create(id);
            // The entry is added only after Create returns, so a factory that throws leaves the
            // cache unchanged, and a later call for the same ID tries the factory again.
            this.m_cache.Add(id, result);
            return result;
        }
        /// <summary>
        /// Disposes each cached wrapper and then empties the cache, so a second call finds nothing
        /// to dispose. An override that skips the base call leaves the cached wrappers undisposed.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (T current in this.m_cache.Values)
            {
                current.Dispose();
            }
            this.m_cache.Clear();
        }
        /// <summary>
        /// Keyed by drawing ID. Because the field is readonly, the same dictionary serves the
        /// container for its whole life, and clear_cache only empties it.
        /// </summary>
        private readonly Dictionary<int, T> m_cache = new Dictionary<int, T>();
        /// <summary>
        /// The factory is passed in on each get_from_cache call rather than stored, so different
        /// call sites can build wrappers for the same container in different ways.
        /// </summary>
        public interface IDrawingCreator
        {
            /// <summary>
            /// Called only for an ID that has no cached entry; its result becomes the cached
            /// instance for that ID.
            /// </summary>
            T Create(int id);
        }
    }
    /// <summary>
    /// Connects the internal GetFirst/GetNext walk to IEnumerable&lt;TIface&gt;. The T : TIface
    /// constraint is what lets each concrete wrapper be yielded as the public interface type.
    /// </summary>
    public abstract class DrawingsList<T, TIface> : DrawingsContainer<T>, ISimpleDrwCollection<T> where T : TIface, IDisposable where TIface : IDrawObject
    {
        /// <summary>
        /// Holds only the collection and the drawing source, not a position, so every GetEnumerator
        /// call starts a fresh walk from GetFirst and sees the drawings that exist at that moment.
        /// </summary>
        private sealed class EnumeratorImpl : IEnumerable<TIface>, IEnumerable
        {
            private readonly ISimpleDrwCollection<T> m_enumer;
            private readonly EDrawingSource m_cat;
            public EnumeratorImpl(ISimpleDrwCollection<T> enumer, EDrawingSource drawingSource)
            {
                this.m_enumer = enumer;
                this.m_cat = drawingSource;
            }
            /// <summary>
            /// Lazy walk over a chain: GetFirst supplies the start, then each GetNext receives the
            /// item yielded last. Example: with drawings A, B, C, GetFirst gives A, GetNext(A)
            /// gives B, GetNext(B) gives C, and GetNext(C) returns false, so the sequence is A, B,
            /// C. When GetFirst returns false, nothing is yielded and GetNext is never called.
            /// </summary>
            public IEnumerator<TIface> GetEnumerator()
            {
                T first;
                if (this.m_enumer.GetFirst(this.m_cat, out first))
                {
                    yield return first;
                    T next;
                    // The previous drawing is the only cursor, so GetNext must find the successor
                    // from that object alone.
                    while (this.m_enumer.GetNext(this.m_cat, first, out next))
                    {
                        yield return next;
                        // Moving the cursor forward is required; without it, GetNext would keep
                        // receiving the first drawing and the loop would not end while that
                        // drawing has a successor.
                        first = next;
                    }
                }
                yield break;
            }
            /// <summary>
            /// Non-generic enumeration goes through the same walk.
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }
        /// <summary>
        /// Must return false when the source has no drawings; the enumerator then ignores the out
        /// value.
        /// </summary>
        public abstract bool GetFirst(EDrawingSource drawingSource, out T drw);
        /// <summary>
        /// Must return false after the last drawing of the source. A true result that hands back
        /// prev itself would make enumeration endless.
        /// </summary>
        public abstract bool GetNext(EDrawingSource drawingSource, T prev, out T drw);
        /// <summary>
        /// Wraps this instance rather than copying the drawings, so the returned sequence can be
        /// enumerated several times, and each pass queries the derived class again.
        /// </summary>
        protected IEnumerable<TIface> GetDrwCollection(EDrawingSource drawingSource)
        {
            return new DrawingsList<T, TIface>.EnumeratorImpl(this, drawingSource);
        }
    }
    /// <summary>
    /// Derived text containers supply the wrapper type, both Create overloads that take a placement
    /// argument, and Active; this base adds the explicit ITextContainer members on top.
    /// </summary>
    public abstract class TextCreator<T> : DrawingsList<T, ITextObject>, ITextContainer where T : ITextObject, IDisposable
    {
        public abstract ITextObject Create(ChartPoint point, string text, int dataStream);
        public abstract ITextObject Create(ChartPoint point, string text, bool onSameSubchart);
        public abstract ITextObject Active { get; }
        /// <summary>
        /// Reachable only through an ITextContainer reference. It forwards to the bool overload
        /// with onSameSubchart false, so derived classes never implement the two-argument form
        /// themselves.
        /// </summary>
        ITextObject ITextContainer.Create(ChartPoint point, string text)
        {
            return this.Create(point, text, false);
        }
        /// <summary>
        /// Exposes the lazy GetFirst/GetNext walk; each enumeration queries the derived class again
        /// for the given drawing source.
        /// </summary>
        IEnumerable<ITextObject> ITextContainer.GetTextObjects(EDrawingSource drawingSource)
        {
            return base.GetDrwCollection(drawingSource);
        }
    }
    /// <summary>
    /// Same pattern as TextCreator, for trend lines: derived classes provide the wrapper type, the
    /// start/end Create overloads and Active.
    /// </summary>
    public abstract class TrendLineCreator<T> : DrawingsList<T, ITrendLineObject>, ITrendLineContainer where T : ITrendLineObject, IDisposable
    {
        public abstract ITrendLineObject Create(ChartPoint start, ChartPoint end, int dataStream);
        public abstract ITrendLineObject Create(ChartPoint start, ChartPoint end, bool onSameSubchart);
        public abstract ITrendLineObject Active { get; }
        /// <summary>
        /// The short interface form always lands in the bool overload with onSameSubchart false.
        /// </summary>
        ITrendLineObject ITrendLineContainer.Create(ChartPoint start, ChartPoint end)
        {
            return this.Create(start, end, false);
        }
        /// <summary>
        /// Yields the derived class's trend lines for the given drawing source, walked lazily one
        /// GetNext call at a time.
        /// </summary>
        IEnumerable<ITrendLineObject> ITrendLineContainer.GetTrendLineObjects(EDrawingSource drawingSource)
        {
            return base.GetDrwCollection(drawingSource);
        }
    }
    /// <summary>
    /// Same pattern, for arrows; here the extra Create argument is the direction flag, which
    /// IArrowObject later exposes as read-only.
    /// </summary>
    public abstract class ArrowCreator<T> : DrawingsList<T, IArrowObject>, IArrowContainer where T : IArrowObject, IDisposable
    {
        public abstract IArrowObject Create(ChartPoint point, bool direction, int dataStream);
        public abstract IArrowObject Create(ChartPoint point, bool direction, bool onSameSubchart);
        public abstract IArrowObject Active { get; }
        /// <summary>
        /// Forwards with onSameSubchart false; the direction flag passes through unchanged.
        /// </summary>
        IArrowObject IArrowContainer.Create(ChartPoint point, bool direction)
        {
            return this.Create(point, direction, false);
        }
        /// <summary>
        /// Lazy walk over the arrows of the chosen drawing source.
        /// </summary>
        IEnumerable<IArrowObject> IArrowContainer.GetArrowObjects(EDrawingSource drawingSource)
        {
            return base.GetDrwCollection(drawingSource);
        }
    }
    /// <summary>
    /// Members carry explicit, non-consecutive values, so any cast between this enum and an integer
    /// depends on exactly these numbers. default(BuildVolumeOn), which is 0, matches no member.
    /// </summary>
    public enum BuildVolumeOn
    {
        TickCount = 324,
        Volume = 249
    }
    /// <summary>
    /// Implicit values run from 0 to 5 in declaration order, so Default is also what an
    /// uninitialized field of this type reads as. Exposed through IApplicationInfo.CalcReason.
    /// </summary>
    public enum CalculationReason
    {
        Default,
        LeftMouseClick,
        RightMouseClick,
        Timer,
        MarketPositionChange,
        OrderFilled
    }
    /// <summary>
    /// Values after an explicit one continue from it: PointAndFigure is 4, Kagi 5, Renko 6,
    /// LineBreak 7 and HeikinAshi 8, then FootPrint 10 and CumulativeDelta 11. No member has 1, 2,
    /// 3 or 9.
    /// </summary>
    public enum ChartType
    {
        Regular,
        PointAndFigure = 4,
        Kagi,
        Renko,
        LineBreak,
        HeikinAshi,
        FootPrint = 10,
        CumulativeDelta
    }
    public enum ChartTypeCommonOptions
    {
        BREAK_ON_SESSION = 1098
    }
    public enum CumulativeDeltaAttributes
    {
        CHART_TYPE = 1130
    }
    /// <summary>
    /// NOTHING is 0, so it is also the default value of this type.
    /// </summary>
    public enum CumulativeDeltaChartType
    {
        NOTHING,
        ASK_TRADE_BID_TRADE,
        DELTA_UP_TICK_DOWN_TICK
    }
    /// <summary>
    /// Reported by IDataLoaderResult.Event: None is 0, History 1, RTUpdateLastBar 2 and RTNewBar 3.
    /// </summary>
    public enum DataLoadedEvent
    {
        None,
        History,
        RTUpdateLastBar,
        RTNewBar
    }
    /// <summary>
    /// Declared out of numeric order: DaysBack is 274, BarsBack 275 and FromTo 276. Casts must use
    /// these numbers, and 0 names no member.
    /// </summary>
    public enum DataRequestType
    {
        FromTo = 276,
        DaysBack = 274,
        BarsBack = 275
    }
    public enum EAlertType
    {
        Disabled,
        BreakoutIntrabar,
        BreakoutOnClose
    }
    /// <summary>
    /// Portfolio is pinned to 10, while Charting and Scanner take 1 and 2.
    /// IApplicationInfo.ApplicationCode returns one of these values.
    /// </summary>
    public enum EApplicationCode
    {
        Unknown,
        Charting,
        Scanner,
        Portfolio = 10
    }
    /// <summary>
    /// Each value equals the digit in its name, from 0 through 13; used by IArrowObject.Style.
    /// </summary>
    public enum EArrowForms
    {
        ArrowForm0,
        ArrowForm1,
        ArrowForm2,
        ArrowForm3,
        ArrowForm4,
        ArrowForm5,
        ArrowForm6,
        ArrowForm7,
        ArrowForm8,
        ArrowForm9,
        ArrowForm10,
        ArrowForm11,
        ArrowForm12,
        ArrowForm13
    }
    /// <summary>
    /// None is -1, so the language default of 0 is Open, not None; a zero-initialized EBarState
    /// reads as Open. Returned by IInstrument.Status.
    /// </summary>
    public enum EBarState
    {
        None = -1,
        Open,
        Inside,
        Close
    }
    /// <summary>
    /// Passed to IChartCustomDrawer.Draw, with values 0 through 4 in declaration order.
    /// </summary>
    public enum EDrawPhases
    {
        AfterBGFill,
        BeforeBGShapes,
        BeforeSeries,
        BeforeFGShapes,
        Final
    }
    /// <summary>
    /// Starts at 1, so 0 names no member. Selects which drawings GetFirst, GetNext and the
    /// Get...Objects methods walk.
    /// </summary>
    public enum EDrawingSource
    {
        CurrentTech = 1,
        NotCurrentTechOrManual,
        AnyTechOrManual,
        CurrentTechOrManual,
        NotCurrentTech,
        AnyTech,
        Manual
    }
    /// <summary>
    /// Long and Short are +1 and -1 and Flat is 0, so the integer value carries the direction as a
    /// sign; default(EMarketPositionSide) is Flat.
    /// </summary>
    public enum EMarketPositionSide
    {
        Flat,
        Long = 1,
        Short = -1
    }
    /// <summary>
    /// Buy is 0, Sell 1, SellShort 2 and BuyToCover 3; reported by ITradeOrder.Action.
    /// </summary>
    public enum EOrderAction
    {
        Buy,
        Sell,
        SellShort,
        BuyToCover
    }
    public enum EPlotShapes
    {
        Line,
        Histogram,
        Point,
        Cross,
        BarHigh,
        BarLow,
        LeftTick,
        RightTick
    }
    public enum EPlotStyle
    {
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot,
        Invisible
    }
    /// <summary>
    /// Starts at 1: Tick is 1, Minute 2, Hour 3, Day 4, and so on up to OrigPoints 13. 0 names no
    /// member.
    /// </summary>
    public enum EResolution
    {
        Tick = 1,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year,
        Volume,
        Second,
        Quarter,
        Points,
        Change,
        OrigPoints
    }
    public enum ESpecOrdersMode
    {
        PerContract,
        PerPosition
    }
    /// <summary>
    /// None is declared first but has the value 254, while Future is 0, so default(ESymbolCategory)
    /// is Future, not None. The later explicit values leave gaps: IndexOption through Forex run 8
    /// to 12, then FutureRolover is 18 and Commodity 19.
    /// </summary>
    public enum ESymbolCategory
    {
        None = 254,
        Future = 0,
        FutureOption,
        Stock,
        StockOption,
        Index,
        CurrOption,
        IndexOption = 8,
        Cash,
        Bond,
        Spread,
        Forex,
        FutureRolover = 18,
        Commodity
    }
    /// <summary>
    /// Passed to ISymbolsStorage.AddSymbol; Custom is 0.
    /// </summary>
    public enum ESymbolSettingsType
    {
        Custom,
        Exchange,
        Dictionary
    }
    /// <summary>
    /// Starts at 1, so 0 names no member; read and set through ITrendLineObject.Style.
    /// </summary>
    public enum ETLStyle
    {
        ToolSolid = 1,
        ToolDashed,
        ToolDotted,
        ToolDashed2,
        ToolDashed3
    }
    /// <summary>
    /// Right is 0 and Center 2. ETextStyleV also has Below 0 and Center 2, so the two Center values
    /// match as numbers even though the enums are distinct types.
    /// </summary>
    public enum ETextStyleH
    {
        Right,
        Left,
        Center
    }
    public enum ETextStyleV
    {
        Below,
        Above,
        Center
    }
    /// <summary>
    /// Undefined is 0, so an unset value reads as Undefined.
    /// </summary>
    public enum ETickTradedSide
    {
        Undefined,
        AskTraded,
        BidTraded
    }
    public enum ExitFromOneEntryOnce
    {
        FillAndKillExitOrder,
        StandardCalculation
    }
    /// <summary>
    /// Explicit values with a gap: CHART_TYPE is 1120 and PRINT_SHOW_PERCENT is 1122.
    /// </summary>
    public enum FootPrintAttributes
    {
        CHART_TYPE = 1120,
        PRINT_SHOW_PERCENT = 1122
    }
    /// <summary>
    /// BID_ASK_VOL is 0, which makes it the default.
    /// </summary>
    public enum FootPrintChartType
    {
        BID_ASK_VOL,
        TOTAL_VOL,
        DELTA_ASK_BID_VOL
    }
    public delegate T GetLambda<T>(int barsBack);
    /// <summary>
    /// Alert comes in a plain form and in a form that takes a format string with arguments. Enabled
    /// and CheckAlertLastBar are get-only, so scripts can query them but cannot switch them through
    /// this interface.
    /// </summary>
    public interface IAlert
    {
        void Alert();
        void Alert(string format, params object[] _args);
        void Cancel();
        bool Enabled
        {
            get;
        }
        bool CheckAlertLastBar
        {
            get;
        }
    }
    /// <summary>
    /// Every member is get-only, so a script can learn about chart scale, screen time range, user
    /// and run mode but cannot change any of them through this interface.
    /// </summary>
    public interface IApplicationInfo
    {
        double BarSpacing
        {
            get;
        }
        int ChartShiftBars
        {
            get;
        }
        int ChartShiftPcnt
        {
            get;
        }
        double HighestScaleValue
        {
            get;
        }
        double LowestScaleValue
        {
            get;
        }
        DateTime LeftScreenTime
        {
            get;
        }
        DateTime RightScreenTime
        {
            get;
        }
        bool Optimizing
        {
            get;
        }
        bool IOGEnabled
        {
            get;
        }
        bool IsRealTimeCalc
        {
            get;
        }
        bool IsAutoTradingMode
        {
            get;
        }
        bool OrderConfirmationRequired
        {
            get;
        }
        long UserID
        {
            get;
        }
        Color BGColor
        {
            get;
        }
        EApplicationCode ApplicationCode
        {
            get;
        }
        string UserName
        {
            get;
        }
        IntPtr ChartWindowHWND
        {
            get;
        }
        int ScannerRow
        {
            get;
        }
        /// <summary>
        /// Reports why the current calculation ran, as a CalculationReason whose zero value is
        /// Default.
        /// </summary>
        CalculationReason CalcReason
        {
            get;
        }
    }
    /// <summary>
    /// Adds a write-only DefaultValue to the two-dimensional series; with no getter, the default
    /// cannot be read back through this interface.
    /// </summary>
    public interface IArray2D<T> : IArraySeries2D<T>
    {
        T DefaultValue
        {
            set;
        }
    }
    public interface IArraySeries2D<T>
    {
        /// <summary>
        /// Each bars-ago offset yields a whole T[,] rather than one element; Length1 and Length2
        /// are exposed next to it.
        /// </summary>
        T[,] this[int barsAgo]
        {
            get;
        }
        int Length1
        {
            get;
        }
        int Length2
        {
            get;
        }
    }
    /// <summary>
    /// One-dimensional counterpart: each bars-ago offset yields a T[], and Length is read
    /// separately.
    /// </summary>
    public interface IArraySeries<T>
    {
        T[] this[int barsAgo]
        {
            get;
        }
        int Length
        {
            get;
        }
    }
    public interface IArray<T> : IArraySeries<T>
    {
        T DefaultValue
        {
            set;
        }
    }
    /// <summary>
    /// The int and bool overloads differ only in their placement argument. The two-argument form
    /// has neither, and ArrowCreator implements it by passing onSameSubchart false.
    /// </summary>
    public interface IArrowContainer
    {
        IArrowObject Create(ChartPoint point, bool direction, int dataStream);
        IArrowObject Create(ChartPoint point, bool direction, bool onSameSubchart);
        IArrowObject Create(ChartPoint point, bool direction);
        IArrowObject Active
        {
            get;
        }
        IEnumerable<IArrowObject> GetArrowObjects(EDrawingSource drawingSource);
    }
    /// <summary>
    /// Position, form, size, colors, text and font can all be changed after creation; Direction
    /// cannot, since it has only a getter.
    /// </summary>
    public interface IArrowObject : IDrawObject, IEquatable<IDrawObject>, IEquatable<IArrowObject>
    {
        ChartPoint Location
        {
            get; set;
        }
        EArrowForms Style
        {
            get; set;
        }
        bool Direction
        {
            get;
        }
        int Size
        {
            get; set;
        }
        Color Color
        {
            get; set;
        }
        Color TextColor
        {
            get; set;
        }
        Color TextBGColor
        {
            get; set;
        }
        string Text
        {
            get; set;
        }
        int TextSize
        {
            get; set;
        }
        /// <summary>
        /// Font styles are read and written one FontStyle value per call, not as a whole font.
        /// </summary>
        bool HaveFont(FontStyle style);
        void SetFont(FontStyle style, bool val);
        string FontName
        {
            get; set;
        }
    }
    public interface IBoolValueAttribute
    {
        bool Value
        {
            get;
        }
    }
    /// <summary>
    /// Abort comes with and without a formatted message; RecalcLastBarAfter takes its delay as a
    /// TimeSpan.
    /// </summary>
    public interface ICalculationControl
    {
        void Abort();
        void Abort(string formatStr, params object[] _args);
        void Recalculate();
        void RecalcLastBarAfter(TimeSpan interval);
    }
    /// <summary>
    /// Every member is read-only except MaxBarsBack, which also has a setter.
    /// </summary>
    public interface ICalculationInfo
    {
        int BaseDataNumber
        {
            get;
        }
        int CurrentDataNumber
        {
            get;
        }
        int ExecOffset
        {
            get;
        }
        int MaxBarsBack
        {
            get; set;
        }
        int MaxBarsForward
        {
            get;
        }
    }
    public interface IChartCommands
    {
        void ScrollToBar(int dataN, int barN);
        void CommandLine(string command);
    }
    /// <summary>
    /// Drawers are added and removed by reference through Register and Unregister. Environment
    /// supplies the conversions between screen and chart coordinates that a drawer works with.
    /// </summary>
    public interface IChartCustomDrawRegistrator
    {
        void Register(IChartCustomDrawer drawer);
        void Unregister(IChartCustomDrawer drawer);
        void ReDraw();
        IDrawDataEnviroment Environment
        {
            get;
        }
    }
    /// <summary>
    /// A registered drawer receives a DrawContext together with the EDrawPhases value for the call,
    /// so a single Draw method serves every phase.
    /// </summary>
    public interface IChartCustomDrawer
    {
        void Draw(DrawContext context, EDrawPhases phase);
    }
    /// <summary>
    /// AccessToolBar and AccessToolBarAsync take the same ToolBarAction argument; Visible is
    /// write-only.
    /// </summary>
    public interface ICustomToolBar
    {
        void AccessToolBar(PowerLanguage.ToolBarAction action);
        void AccessToolBarAsync(PowerLanguage.ToolBarAction action);
        bool Visible
        {
            set;
        }
    }
    /// <summary>
    /// Ask and Bid come back as DOMPrice arrays; Connected is read alongside them.
    /// </summary>
    public interface IDOMData
    {
        DOMPrice[] Ask
        {
            get;
        }
        DOMPrice[] Bid
        {
            get;
        }
        bool Connected
        {
            get;
        }
    }
    /// <summary>
    /// Loading uses a Begin/End pair: BeginLoadData returns an IDataLoaderResult, which is the
    /// argument EndLoadData takes. The loader itself is IDisposable.
    /// </summary>
    public interface IDataLoader : IDisposable
    {
        /// <summary>
        /// Takes the request, a LoadDataCallback sink and a caller state object; IDataLoaderResult
        /// exposes State and Request properties of the same types.
        /// </summary>
        IDataLoaderResult BeginLoadData(InstrumentDataRequest Request, LoadDataCallback Sink, object State);
        void EndLoadData(IDataLoaderResult Result);
    }
    /// <summary>
    /// Bulk data arrives as Bar and BarPriceLevels arrays. RTData and RTData2 are settable nullable
    /// value types, so they can be left empty or replaced, and Event tells which DataLoadedEvent
    /// applies.
    /// </summary>
    public interface IDataLoaderResult
    {
        bool IsCompleted {
            get;
        }
        object State {
            get;
        }
        Bar[] Data {
            get;
        }
        BarPriceLevels[] Data2 {
            get;
        }
        InstrumentDataRequest Request {
            get;
        }
        Bar? RTData {
            get; set;
        }
        BarPriceLevels? RTData2 {
            get; set;
        }
        DataLoadedEvent Event {
            get;
        }
    }
    /// <summary>
    /// Converts both ways between screen PointF and ChartPoint, and between bar indexes and X pixel
    /// positions; indexes are uint while X is int.
    /// </summary>
    public interface IDrawDataEnviroment
    {
        ChartPoint Point2ChartPoint(PointF p);
        PointF ChartPoint2Point(ChartPoint p);
        int BarIndex2PointX(uint index);
        uint PointX2BarIndex(int X);
        IDrawSymbolBars Bars
        {
            get;
        }
        IStatusLine StatusLine
        {
            get;
        }
    }
    /// <summary>
    /// ID is an int, the same key type that get_from_cache caches by. Delete reports its outcome as
    /// a bool, and Locked can be set but not read.
    /// </summary>
    public interface IDrawObject : IEquatable<IDrawObject>
    {
        int ID
        {
            get;
        }
        bool Exist
        {
            get;
        }
        bool Delete();
        bool Locked
        {
            set;
        }
    }
    /// <summary>
    /// Bar access uses uint indexes and counts. The Get overloads return bars through out arrays,
    /// selected by time range, from an index, or between two indexes; GetIndexByTime maps a time to
    /// an index.
    /// </summary>
    public interface IDrawSymbolBars
    {
        void Get(DateTime from, DateTime to, out Bar[] bars);
        uint Count
        {
            get;
        }
        uint PureCount
        {
            get;
        }
        Bar this[uint i]
        {
            get;
        }
        Bar[] All
        {
            get;
        }
        void Get(uint from, out Bar[] bars);
        void Get(uint from, uint to, out Bar[] bars);
        uint GetIndexByTime(DateTime dt);
    }
    /// <summary>
    /// Write and WriteLine take a format string with arguments; Enabled and AtCommentaryBar are
    /// read-only flags.
    /// </summary>
    public interface IExpertCommentary
    {
        bool Enabled
        {
            get;
        }
        bool AtCommentaryBar
        {
            get;
        }
        void Write(string format, params object[] _args);
        void WriteLine(string format, params object[] _args);
    }
    /// <summary>
    /// Redeclares Value with the same type as ISeries&lt;T&gt;.Value, hiding it; in an implementing
    /// class, one public Value property satisfies both declarations.
    /// </summary>
    public interface IFunctionObject<T> : ISeries<T>, IFunctionAbstract
    {
        T Value
        {
            get;
        }
    }
    /// <summary>
    /// Adds current-bar scalars such as HighValue and CloseValue to the bars-ago series inherited
    /// from ISeriesSymbolData. FullSymbolData gives the same series with Current and Count added.
    /// </summary>
    public interface IInstrument : ISeriesSymbolData
    {
        int CurrentBar
        {
            get;
        }
        IInstrumentSettings Info
        {
            get;
        }
        IStatusLine StatusLine
        {
            get;
        }
        double HighValue
        {
            get;
        }
        double LowValue
        {
            get;
        }
        double OpenValue
        {
            get;
        }
        double CloseValue
        {
            get;
        }
        double VolumeValue
        {
            get;
        }
        double TicksValue
        {
            get;
        }
        double UpTicksValue
        {
            get;
        }
        double DownTicksValue
        {
            get;
        }
        double OpenIntValue
        {
            get;
        }
        DateTime TimeValue
        {
            get;
        }
        DateTime LastBarTime
        {
            get;
        }
        bool LastBarOnChart
        {
            get;
        }
        bool LastBarInSession
        {
            get;
        }
        double Point
        {
            get;
        }
        EBarState Status
        {
            get;
        }
        IROList<SessionObject> Sessions
        {
            get;
        }
        ISeriesSymbolDataRand FullSymbolData
        {
            get;
        }
        IDOMData DOM
        {
            get;
        }
        InstrumentDataRequest Request
        {
            get;
        }
        DateTime BarUpdateTime
        {
            get;
        }
        uint TickIDValue
        {
            get;
        }
    }
    /// <summary>
    /// Read-only description of an instrument: naming strings, doubles for price scale, point
    /// values, minimum move, strike and margin, the category as ESymbolCategory, and BVO as
    /// BuildVolumeOn.
    /// </summary>
    public interface IInstrumentSettings
    {
        string Name
        {
            get;
        }
        string DataFeed
        {
            get;
        }
        string Description
        {
            get;
        }
        ESymbolCategory Category
        {
            get;
        }
        string Exchange
        {
            get;
        }
        double PriceScale
        {
            get;
        }
        double PointValue
        {
            get;
        }
        double BigPointValue
        {
            get;
        }
        double MinMove
        {
            get;
        }
        Resolution Resolution
        {
            get;
        }
        double DailyLimit
        {
            get;
        }
        MTPA_MCSymbolInfo2 ASymbolInfo2
        {
            get;
        }
        DateTime Expiration
        {
            get;
        }
        DateTime ExpirationFromVendor
        {
            get;
        }
        RequestTimeZone TimeZone
        {
            get;
        }
        RequestQuoteField QuoteField
        {
            get;
        }
        string SessionName
        {
            get;
        }
        double StrikePrice
        {
            get;
        }
        OptionType OptionType
        {
            get;
        }
        DataRequest Request
        {
            get;
        }
        BuildVolumeOn BVO
        {
            get;
        }
        double Margin
        {
            get;
        }
        MTPA_MCSymbolCurrency CurrencyCode
        {
            get;
        }
    }
    /// <summary>
    /// Side is an EMarketPositionSide while Value is a plain int; OpenTrades and ClosedTrades are
    /// both read-only IROList&lt;ITrade&gt; views.
    /// </summary>
    public interface IMarketPosition
    {
        EMarketPositionSide Side
        {
            get;
        }
        double Profit
        {
            get;
        }
        double ProfitPerContract
        {
            get;
        }
        double OpenProfit
        {
            get;
        }
        double MaxDrawDown
        {
            get;
        }
        double MaxRunUp
        {
            get;
        }
        int OpenLots
        {
            get;
        }
        int Value
        {
            get;
        }
        IROList<ITrade> OpenTrades
        {
            get;
        }
        IROList<ITrade> ClosedTrades
        {
            get;
        }
    }
    public enum IOGMode
    {
        Disabled,
        Enabled
    }
    /// <summary>
    /// Each factory returns an order object whose Send overloads fit the order kind: market orders
    /// take no price, Stop and Limit share IOrderPriced with one price, and StopLimit takes two
    /// prices.
    /// </summary>
    public interface IOrderCreator
    {
        IOrderMarket MarketNextBar(SOrderParameters orderParams);
        IOrderMarket MarketThisBar(SOrderParameters orderParams);
        IOrderPriced Stop(SOrderParameters orderParams);
        IOrderPriced Limit(SOrderParameters orderParams);
        IOrderStopLimit StopLimit(SOrderParameters orderParams);
    }
    /// <summary>
    /// The Send overloads can optionally rename the order and set the lot count; the parameterless
    /// form does neither.
    /// </summary>
    public interface IOrderMarket : IOrderObject
    {
        void Send();
        void Send(int numLots);
        void Send(string new_name);
        void Send(string new_name, int numLots);
    }
    public interface IOrderObject
    {
        Order Info
        {
            get;
        }
        int ID
        {
            get;
        }
    }
    /// <summary>
    /// In every overload, the optional new name comes first, then the price, then the optional lot
    /// count.
    /// </summary>
    public interface IOrderPriced : IOrderObject
    {
        void Send(double price);
        void Send(double price, int numLots);
        void Send(string new_name, double price);
        void Send(string new_name, double price, int numLots);
    }
    /// <summary>
    /// The stop price always comes before the limit price.
    /// </summary>
    public interface IOrderStopLimit : IOrderObject
    {
        void Send(double stopPrice, double limitPrice);
        void Send(double stopPrice, double limitPrice, int numLots);
        void Send(string new_name, double stopPrice, double limitPrice);
        void Send(string new_name, double stopPrice, double limitPrice, int numLots);
    }
    public interface IOutput
    {
        void Write(string format, params object[] args);
        void WriteLine(string format, params object[] args);
        void Clear();
    }
    /// <summary>
    /// Redeclares the ISeries&lt;T&gt; indexer with a setter, so values for past bars can be
    /// written by offset.
    /// </summary>
    public interface IPlotAttributesArray<T> : ISeries<T>
    {
        T this[int barsAgo]
        {
            get; set;
        }
    }
    /// <summary>
    /// The Set overloads fill in value, color and width, with or without a bars-ago offset. Values,
    /// Colors and Widths expose the same three attributes as separate writable per-bar arrays.
    /// </summary>
    public interface IPlotObject : IPlotObjectBase<double>
    {
        void Set(double val, Color color, int width);
        void Set(double val, KnownColor color, int width);
        void Set(int barsAgo, double val);
        void Set(int barsAgo, double val, Color color);
        void Set(int barsAgo, double val, KnownColor color);
        void Set(int barsAgo, double val, Color color, int width);
        void Set(int barsAgo, double val, KnownColor color, int width);
        IPlotAttributesArray<double> Values
        {
            get;
        }
        IPlotAttributesArray<Color> Colors
        {
            get;
        }
        IPlotAttributesArray<int> Widths
        {
            get;
        }
    }
    /// <summary>
    /// Base plot contract over the value type T: Set with an optional color given as Color or
    /// KnownColor, Reset, and a settable background color.
    /// </summary>
    public interface IPlotObjectBase<T>
    {
        void Set(T val);
        void Set(T val, Color color);
        void Set(T val, KnownColor color);
        void Reset();
        string Name
        {
            get;
        }
        Color BGColor
        {
            get; set;
        }
    }
    /// <summary>
    /// Mostly read-only portfolio figures; PortfolioEntriesPriority is write-only, and
    /// SetMaxPotentialLossPerContract returns a bool.
    /// </summary>
    public interface IPortfolioPerformance
    {
        int CurrentEntries
        {
            get;
        }
        double GrossLoss
        {
            get;
        }
        double GrossProfit
        {
            get;
        }
        double InvestedCapital
        {
            get;
        }
        int LossTradesNumber
        {
            get;
        }
        double MarginPerContract
        {
            get;
        }
        double MaxIDDrawdown
        {
            get;
        }
        double MaxOpenPositionPotentialLoss
        {
            get;
        }
        double MaxPotentialLossPerContract
        {
            get;
        }
        double MaxRiskEquityPerPosPercent
        {
            get;
        }
        double NetProfit
        {
            get;
        }
        double OpenPositionProfit
        {
            get;
        }
        int ProfitTradesNumber
        {
            get;
        }
        double PercentProfit
        {
            get;
        }
        Lambda<double> PortfolioEntriesPriority
        {
            set;
        }
        double StrategyDrawdown
        {
            get;
        }
        double TotalMaxRiskEquityPercent
        {
            get;
        }
        int TotalTrades
        {
            get;
        }
        /// <summary>
        /// The three overloads drop price, then contracts, from the right; side is always passed as
        /// an int.
        /// </summary>
        double CalcMaxPotentialLossForEntry(int side, int contracts, double price);
        double CalcMaxPotentialLossForEntry(int side, int contracts);
        double CalcMaxPotentialLossForEntry(int side);
        bool SetMaxPotentialLossPerContract(double newValue);
    }
    /// <summary>
    /// Adds Items, which hands out a List&lt;T&gt;, to the indexer-and-enumeration contract of
    /// IROList&lt;T&gt;.
    /// </summary>
    public interface IROListObjectEx<T> : IROList<T>, IEnumerable<T>, IEnumerable
    {
        List<T> Items
        {
            get;
        }
    }
    /// <summary>
    /// Count, an int indexer and enumeration; no member adds or removes items.
    /// </summary>
    public interface IROList<T> : IEnumerable<T>, IEnumerable
    {
        int Count
        {
            get;
        }
        T this[int idx]
        {
            get;
        }
    }
    /// <summary>
    /// Every member is an ISeries read by bars-ago offset: prices and volume-like data are doubles,
    /// and Time is a DateTime.
    /// </summary>
    public interface ISeriesSymbolData
    {
        ISeries<DateTime> Time
        {
            get;
        }
        ISeries<double> High
        {
            get;
        }
        ISeries<double> Low
        {
            get;
        }
        ISeries<double> Open
        {
            get;
        }
        ISeries<double> Close
        {
            get;
        }
        ISeries<double> Volume
        {
            get;
        }
        ISeries<double> Ticks
        {
            get;
        }
        ISeries<double> UpTicks
        {
            get;
        }
        ISeries<double> DownTicks
        {
            get;
        }
        ISeries<double> OpenInt
        {
            get;
        }
    }
    /// <summary>
    /// Adds Current and Count as ints next to the inherited series.
    /// </summary>
    public interface ISeriesSymbolDataRand : ISeriesSymbolData
    {
        int Current
        {
            get;
        }
        int Count
        {
            get;
        }
    }
    /// <summary>
    /// Read-only by offset: the indexer takes a bars-ago count, and Value is a separate getter.
    /// IVar and IPlotAttributesArray build writable variants on top of it.
    /// </summary>
    public interface ISeries<T>
    {
        T this[int barsAgo]
        {
            get;
        }
        T Value
        {
            get;
        }
    }
    /// <summary>
    /// Has no access modifier, so it is internal to the assembly. DrawingsList implements it,
    /// EnumeratorImpl drives it, and the walk's cursor is the prev drawing itself.
    /// </summary>
    interface ISimpleDrwCollection<T>
    {
        bool GetFirst(EDrawingSource drawingSource, out T drw);
        bool GetNext(EDrawingSource drawingSource, T prev, out T drw);
    }
    /// <summary>
    /// Every member is get-only: prices and volumes are doubles, and Time is a DateTime.
    /// </summary>
    public interface IStatusLine
    {
        DateTime Time
        {
            get;
        }
        double High
        {
            get;
        }
        double Low
        {
            get;
        }
        double Open
        {
            get;
        }
        double Close
        {
            get;
        }
        double PrevClose
        {
            get;
        }
        double Ask
        {
            get;
        }
        double Bid
        {
            get;
        }
        double Last
        {
            get;
        }
        double TotalVolume
        {
            get;
        }
        double OpenInt
        {
            get;
        }
        double DailyVolume
        {
            get;
        }
        double LastVolume
        {
            get;
        }
    }
    /// <summary>
    /// Extends IStudy with trade statistics. PositionSide is an int rather than an
    /// EMarketPositionSide, and CurrentPosition and Positions give the IMarketPosition views.
    /// </summary>
    public interface IStrategy : IStudy
    {
        int PositionSide
        {
            get;
        }
        double AvgBarsEvenTrade
        {
            get;
        }
        double AvgBarsLosTrade
        {
            get;
        }
        double AvgBarsWinTrade
        {
            get;
        }
        double GrossLoss
        {
            get;
        }
        double GrossProfit
        {
            get;
        }
        double LargestLosTrade
        {
            get;
        }
        double LargestWinTrade
        {
            get;
        }
        int MaxConsecLosers
        {
            get;
        }
        int MaxConsecWinners
        {
            get;
        }
        int MaxLotsHeld
        {
            get;
        }
        double MaxDrawDown
        {
            get;
        }
        int NumEvenTrades
        {
            get;
        }
        int NumLosTrades
        {
            get;
        }
        int NumWinTrades
        {
            get;
        }
        double PercentProfit
        {
            get;
        }
        int TotalBarsEvenTrades
        {
            get;
        }
        int TotalBarsLosTrades
        {
            get;
        }
        int TotalBarsWinTrades
        {
            get;
        }
        int TotalTrades
        {
            get;
        }
        IPortfolioPerformance Portfolio
        {
            get;
        }
        IMarketPosition CurrentPosition
        {
            get;
        }
        IROList<IMarketPosition> Positions
        {
            get;
        }
        double Commission
        {
            get;
        }
        double Slippage
        {
            get;
        }
        double InitialCapital
        {
            get;
        }
        double InterestRate
        {
            get;
        }
    }
    /// <summary>
    /// MarketPosition, MarketPositionAtBroker and MarketPositionAtBrokerForTheStrategy are three
    /// separate int readings; the two broker readings have matching average entry prices.
    /// </summary>
    public interface IStrategyPerformance
    {
        double AvgEntryPrice
        {
            get;
        }
        double OpenEquity
        {
            get;
        }
        double ClosedEquity
        {
            get;
        }
        int MarketPosition
        {
            get;
        }
        int MarketPositionAtBroker
        {
            get;
        }
        int MarketPositionAtBrokerForTheStrategy
        {
            get;
        }
        double AvgEntryPriceAtBroker
        {
            get;
        }
        double AvgEntryPriceAtBrokerForTheStrategy
        {
            get;
        }
        IStrategy[] Signals
        {
            get;
        }
        /// <summary>
        /// Plot values are addressed by number and can be both read and written.
        /// </summary>
        double GetPlotValue(int plot_num);
        void SetPlotValue(int plot_num, double value);
        /// <summary>
        /// Takes a time, source and target MTPA_MCSymbolCurrency codes, and the amount to convert.
        /// </summary>
        double ConvertCurrency(DateTime when, MTPA_MCSymbolCurrency from, MTPA_MCSymbolCurrency to, double value);
    }
    /// <summary>
    /// Central access point for a script: the main Bars, any other stream through BarsOfData (with
    /// MaxDataStream and IsExist alongside), output, alerts, the three drawing containers, and
    /// execution and environment info.
    /// </summary>
    public interface IStudy
    {
        string Name
        {
            get;
        }
        IInstrument Bars
        {
            get;
        }
        IInstrument BarsOfData(int dataStream);
        int MaxDataStream
        {
            get;
        }
        bool IsExist(int dataStream);
        IOutput Output
        {
            get;
        }
        IAlert Alerts
        {
            get;
        }
        ITextContainer DrwText
        {
            get;
        }
        ITrendLineContainer DrwTrendLine
        {
            get;
        }
        IArrowContainer DrwArrow
        {
            get;
        }
        IStrategyPerformance StrategyInfo
        {
            get;
        }
        ICalculationInfo ExecInfo
        {
            get;
        }
        ICalculationControl ExecControl
        {
            get;
        }
        IApplicationInfo Environment
        {
            get;
        }
        IExpertCommentary ExpertCommentary
        {
            get;
        }
    }
    /// <summary>
    /// GetIndexer returns one Indexator per data stream. AddVariable takes a data stream with each
    /// IVariablesControl it registers, while AddFunction takes none.
    /// </summary>
    public interface IStudyControl
    {
        Indexator GetIndexer(int dataStream);
        void AddVariable(IVariablesControl var, int dataStream);
        void AddFunction(IFunctionAbstract func);
        int StudyDataNumber
        {
            get;
        }
    }
    /// <summary>
    /// The GetSymbols overloads combine the data feed with optional name, category and exchange
    /// filters. AddSymbol takes the symbol info, the feed and an ESymbolSettingsType, and returns
    /// an int.
    /// </summary>
    public interface ISymbolsStorage
    {
        MTPA_MCSymbolInfo2[] GetSymbols(string data_feed);
        MTPA_MCSymbolInfo2[] GetSymbols(string data_feed, string name);
        MTPA_MCSymbolInfo2[] GetSymbols(string data_feed, string name, ESymbolCategory _cat);
        MTPA_MCSymbolInfo2[] GetSymbols(string data_feed, ESymbolCategory _cat);
        MTPA_MCSymbolInfo2[] GetSymbols(string data_feed, ESymbolCategory _cat, string Exchange);
        MTPA_MCSymbolInfo2[] GetSymbols(string data_feed, string name, ESymbolCategory _cat, string Exchange);
        int AddSymbol(MTPA_MCSymbolInfo2 symbol_info, string data_feed, ESymbolSettingsType settings_type);
    }
    /// <summary>
    /// As with the other containers, TextCreator implements the two-argument Create by passing
    /// onSameSubchart false.
    /// </summary>
    public interface ITextContainer
    {
        ITextObject Create(ChartPoint point, string text, int dataStream);
        ITextObject Create(ChartPoint point, string text, bool onSameSubchart);
        ITextObject Create(ChartPoint point, string text);
        ITextObject Active
        {
            get;
        }
        IEnumerable<ITextObject> GetTextObjects(EDrawingSource drawingSource);
    }
    /// <summary>
    /// Every member is get-only: EntryOrder and ExitOrder expose ITradeOrder details, and IsOpen
    /// and IsLong are flags.
    /// </summary>
    public interface ITrade
    {
        ITradeOrder EntryOrder
        {
            get;
        }
        ITradeOrder ExitOrder
        {
            get;
        }
        double CommissionValue
        {
            get;
        }
        double Profit
        {
            get;
        }
        bool IsOpen
        {
            get;
        }
        bool IsLong
        {
            get;
        }
    }
    /// <summary>
    /// One side of a trade: price, bar number, time, contract count, name, EOrderAction and
    /// OrderCategory.
    /// </summary>
    public interface ITradeOrder
    {
        double Price
        {
            get;
        }
        int BarNumber
        {
            get;
        }
        DateTime Time
        {
            get;
        }
        int Contracts
        {
            get;
        }
        string Name
        {
            get;
        }
        EOrderAction Action
        {
            get;
        }
        OrderCategory Category
        {
            get;
        }
    }
    /// <summary>
    /// TrendLineCreator implements the two-argument Create by passing onSameSubchart false.
    /// </summary>
    public interface ITrendLineContainer
    {
        ITrendLineObject Create(ChartPoint start, ChartPoint end,int dataStream);
        ITrendLineObject Create(ChartPoint start, ChartPoint end, bool onSameSubchart);
        ITrendLineObject Create(ChartPoint start, ChartPoint end);
        ITrendLineObject Active
        {
            get;
        }
        IEnumerable<ITrendLineObject> GetTrendLineObjects(EDrawingSource drawingSource);
    }
    /// <summary>
    /// Endpoints, color, style, alert mode, size and both extension flags are all settable;
    /// PriceValue reads the line as a double at a given DateTime.
    /// </summary>
    public interface ITrendLineObject : IDrawObject, IEquatable<IDrawObject>, IEquatable<ITrendLineObject>
    {
        ChartPoint Begin
        {
            get;
            set;
        }
        ChartPoint End
        {
            get;
            set;
        }
        Color Color
        {
            get;
            set;
        }
        ETLStyle Style
        {
            get;
            set;
        }
        EAlertType Alert
        {
            get;
            set;
        }
        int Size
        {
            get;
            set;
        }
        bool ExtLeft
        {
            get;
            set;
        }
        bool ExtRight
        {
            get;
            set;
        }
        double PriceValue(DateTime dateTime);
    }
    /// <summary>
    /// Redeclares Value with a setter, adds a write-only DefaultValue, and carries the
    /// IVariablesControl lifecycle calls.
    /// </summary>
    public interface IVar<T> : ISeries<T>, IVariablesControl
    {
        T Value
        {
            get; set;
        }
        T DefaultValue
        {
            set;
        }
    }
    /// <summary>
    /// Three parameterless lifecycle calls; IStudyControl.AddVariable is where an implementation is
    /// registered together with a data stream.
    /// </summary>
    public interface IVariablesControl
    {
        void Initialize();
        void CloseBar();
        void Recovery();
    }
    /// <summary>
    /// Maps a bars-ago offset to an int. RecoveryIndexes and CloseBarIndexes each return a source
    /// and a destination index through out parameters, and BufferSize is read-only.
    /// </summary>
    public interface Indexator
    {
        int this[int barsAgo]
        {
            get;
        }
        int BufferSize
        {
            get;
        }
        void RecoveryIndexes(out int src, out int dst);
        void CloseBarIndexes(out int src, out int dst);
    }
    /// <summary>
    /// Disposable input wrapper: Value is a settable string, Verify takes a candidate string, and
    /// Apply takes no arguments. CustomEdit takes a window handle and returns a string, next to
    /// SupportCustomEdit and ValuesList.
    /// </summary>
    public interface InputProxy : IDisposable
    {
        string Name {
            get;
        }
        string Value {
            get; set;
        }
        Type Type {
            get;
        }
        void Verify(string val);
        void Apply();
        string[] ValuesList {
            get;
        }
        bool SupportCustomEdit {
            get;
        }
        string CustomEdit(IntPtr hwnd);
    }
}
