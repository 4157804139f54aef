/*
 * Turns trade-manager interop items into value-type snapshots for display. Order, Position and
 * Account copy their fields from a native item once, in the constructor, and keep the item only to
 * return it through Object. Raw enums, nullable numbers and dates are hidden with
 * Browsable(false), and DisplayName string properties format them for a property-bound grid. Those
 * string properties throw ArgumentOutOfRangeException for enum values they don't map. Each
 * snapshot exposes an ID string for identity. OrderParams and MCSymbolInfo are plain carriers, and
 * OrderParams also converts its fields into the native MTPA_SOrder3 structure.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using ATCenterProxy.interop;

namespace PowerLanguage.TradeManager
{
    /// <summary>
    /// Pairs native symbol information with the name of the data feed it belongs to.
    /// </summary>
    public struct MCSymbolInfo
    {
        public MCSymbolInfo(MTPA_MCSymbolInfo2 symbol, string dataFeed)
        {
            this.symbol = symbol;
            data_feed = dataFeed;
        }
        public MTPA_MCSymbolInfo2 symbol;
        public string data_feed;
    }

    public struct OrderParams
    {
        public MTPA_OrdrActn action;
        public MTPA_OrdrCtgry category;
        public int contracts;
        public double stop_price;
        public double limit_price;
        public MTPA_OrdrTimeInForce tif;
        public DateTime gtd;
        /// <summary>
        /// Builds a new native struct on each read, and gtd is copied whether or not tif uses a
        /// date.
        /// </summary>
        public MTPA_SOrder3 AsMTPA
        {
            get
            {
                return new MTPA_SOrder3
                {
                    Action=action,
                    Category=category,
                    LimitPrice=limit_price,
                    StopPrice=stop_price,
                    Quantity=contracts,
                    TIFGTDDate=gtd,
                    TIFType=tif
                };
            }
        }
    }

    public struct Order : IDentifiable, INativeObject
    {
        /// <summary>
        /// The one item is also cast to ITC_StrategyInfo and ITC_StrategyOrder, so it must
        /// implement both interfaces or the casts throw InvalidCastException.
        /// </summary>
        public Order(ITC_OrderItem order)
            : this()
        {
            var item=(ITC_StrategyInfo)order;
            // The price step is the reciprocal of PriceScale; for example, a PriceScale of 100
            // gives 0.01.
            m_price_ctx = new PriceCtx((double)1/(int)item.PriceScale, 1);
            IsManual = item.IsManual;
            // Birthday must be present, since .Value on a null date throws
            // InvalidOperationException.
            GeneratedDT = _get_date_time(order.Birthday).Value;
            FinalDT = _get_date_time(order.Deathday);
            // Keeps only the upper 32 bits of the ticket, so 0x0000000500000007 yields 5.
            // BrokerBasedID below keeps the full ticket as invariant decimal text.
            OrderID = (int)(order.OrderTicket >> 32);
            BrokerSpecificID = _get_string(order.BrokerOrderID);
            OCOGroupID = order.OCOGroupID;
            Profile = item.BrokerName;
            Account = item.Account;
            Resolution = item.Resolution;
            StrategyName = item.StrategyName;
            MCSymbol = item.Symbol;
            BrokerSymbol = item.BrokerSymbol;
            Workspace = item.Workspace;
            Name = ((ITC_StrategyOrder)order).OrderName;
            Category = order.Category;
            State = order.State;
            Action = order.Action;
            Contracts = order.QuantityTotal;
            //too hard to sync all with 'slow' power lang
            {
                // A missing filled quantity counts as 0, so LeftContracts still has a value.
                object val = order.QuantityFilled; FilledContracts = object.ReferenceEquals(null, val) ? 0 : (int)val;
            }
            StopPrice = _get_price(order.StopPrice);
            LimitPrice = _get_price(order.LimitPrice);
            ExecPrice = _get_price(order.AvgFillPrice);
            // Converts between two enums by numeric value, so each native TIF value must equal its
            // ETM_OrderTIF counterpart.
            TIF = (ETM_OrderTIF)(int)order.TIF;
            TIFDate = _get_date_time(order.TIFDate);
            MCBasedID = order.OrderTicketEx;
            BrokerBasedID = ((long)order.OrderTicket).ToString(System.Globalization.CultureInfo.InvariantCulture);
            m_impl = order;
        }

        /// <summary>
        /// A null boxed date becomes null; anything else must be a boxed DateTime, or unboxing
        /// throws.
        /// </summary>
        private static DateTime? _get_date_time( object _date)
        {
            if (!object.ReferenceEquals(null, _date))
            {
                return (DateTime)_date;
            }
            return null;
        }

        private static double? _get_price(object price)
        {
            return (null != price) ? (double)price : (double?)null;
        }

        private static string _get_string(object val)
        {
            return (null != val) ? val.ToString() : null;
        }

        [Browsable(false)]
        public bool IsManual { get; private set; }

        [DisplayName("Generated")]
        public DateTime GeneratedDT { get; private set; }

        [DisplayName("Filled/Canceled")]
        public DateTime? FinalDT { get; private set; }

        [Browsable(false)]
        public bool IsDead { get { return FinalDT!= null; } }

        /// <summary>
        /// Sort key: the fill or cancel time once the order is dead, otherwise its creation time.
        /// </summary>
        [Browsable(false)]
        public DateTime Time { get { return FinalDT ?? GeneratedDT; } }


        public string Account { get; private set; }

        public string Profile { get; private set; }

        [Browsable(false)]
        public string MCSymbol { get; private set; }
        [Browsable(false)]
        public string BrokerSymbol { get; private set; }
        /// <summary>
        /// Appends the broker symbol only when it is set and differs, so "ABC" with "XYZ" gives
        /// "ABC (XYZ)".
        /// </summary>
        [DisplayName("Instrument")]
        public string SymbolStr { get { return (MCSymbol == BrokerSymbol || string.IsNullOrEmpty(BrokerSymbol)) ? 
                MCSymbol : String.Format("{0} ({1})",MCSymbol,BrokerSymbol); } }

        public string Resolution { get; private set; }

        [DisplayName("Order Name")]
        public string Name { get; private set; }

        private string m_strategy_name;
        [DisplayName("Strategy Name")]
        public string StrategyName
        {
            // Manual orders always show "Manual Trading", whatever strategy name was stored.
            get { return IsManual ? "Manual Trading" : m_strategy_name; }
            private set { m_strategy_name = value; }
        }

        public string Workspace { get; private set; }

        [Browsable(false)]
        public ETM_OrderAction Action { get; private set; }
        [DisplayName("Action")]
        public string ActionStr { get { switch (Action) { 
            case ETM_OrderAction.ETM_OrderActionBuy:return "Buy";
            case ETM_OrderAction.ETM_OrderActionSell:return "Sell";
            }
            throw new ArgumentOutOfRangeException(Action.ToString()); } }


        [Browsable(false)]
        public ETM_OrderState State { get; private set; }

        [DisplayName("State")]
        public string StateStr
        {
            get
            {
                switch (State)
                {
                    // Shared and Simulate both read "Sent", the native Sent state reads
                    // "Submitted", and Null reads "Saved".
                    case ETM_OrderState.ETM_OrderStateNull: return "Saved";
                    case ETM_OrderState.ETM_OrderStateShared:
                    case ETM_OrderState.ETM_OrderStateSimulate: return "Sent";
                    case ETM_OrderState.ETM_OrderStateSent: return "Submitted";
                    case ETM_OrderState.ETM_OrderStateCanceled: return "Cancelled";
                    case ETM_OrderState.ETM_OrderStateFilled: return "Filled";
                    case ETM_OrderState.ETM_OrderStateRejected: return "Rejected";
                    case ETM_OrderState.ETM_OrderStatePreCanceled: return "PreCancelled";
                    case ETM_OrderState.ETM_OrderStatePartiallyFilled: return "Partially Filled";
                    case ETM_OrderState.ETM_OrderStatePreModified: return "PreModified";
                    case ETM_OrderState.ETM_OrderStateIgnore: return "Ignored";
                }
                throw new ArgumentOutOfRangeException(State.ToString());
            }
        }

        [Browsable(false)]
        public ETM_OrderCategory Category { get; private set; }
        [DisplayName("Category")]
        public string CategoryStr { get { switch (Category) { 
            case ETM_OrderCategory.ETM_OrderCategoryLimit:return "Limit";         
            case ETM_OrderCategory.ETM_OrderCategoryStop:return "Stop";
            case ETM_OrderCategory.ETM_OrderCategoryMarket:return "Market";
            case ETM_OrderCategory.ETM_OrderCategoryMarketRange:return "MarketRange";
            case ETM_OrderCategory.ETM_OrderCategoryStopLimit:return "StopLimit";
            case ETM_OrderCategory.ETM_OrderCategoryUnknown:return "Unsupported";
            default: throw new ArgumentOutOfRangeException(Category.ToString());} } }

        [Browsable(false)]
        public ETM_OrderTIF TIF { get; private set; }
        [DisplayName("TIF")]
        public string TIFStr { get { switch (TIF) { 
            case ETM_OrderTIF.ETM_OrderTIFUnknown:return "Unsupported";
            case ETM_OrderTIF.ETM_OrderTIFNone:return "Unspecified";
            case ETM_OrderTIF.ETM_OrderTIFDay:return "DAY";
            case ETM_OrderTIF.ETM_OrderTIFGTC:return "GTC";
            // Formats TIFDate with default formatting, so a null date gives "GTD()".
            case ETM_OrderTIF.ETM_OrderTIFGTD:return String.Format("GTD({0})",TIFDate);
            case ETM_OrderTIF.ETM_OrderTIFIOC:return "IOC";
            case ETM_OrderTIF.ETM_OrderTIFFOK:return "FOK";
            case ETM_OrderTIF.ETM_OrderTIFAON:return "AON";
            default: throw new ArgumentOutOfRangeException(TIF.ToString());} } }

        [Browsable(false)]
        public DateTime? TIFDate { get; private set; }

        [DisplayName("Quantity")]
        public int Contracts { get; private set; }

        [DisplayName("Qty Filled")]
        public int FilledContracts { get; private set; }

        /// <summary>
        /// For example, 10 ordered with 3 filled leaves 7.
        /// </summary>
        [DisplayName("Qty Left")]
        public int LeftContracts { get { return Contracts - FilledContracts; } }

        [Browsable(false)]
        public double? StopPrice { get; private set; }
        [DisplayName("Stop")]
        public string StopPriceStr { get { return price2string(StopPrice); } }

        /// <summary>
        /// Null prices show as empty text; other prices are formatted through the context built
        /// from PriceScale.
        /// </summary>
        private string price2string(double? price)
        {
            return price.HasValue ? m_price_ctx.ToString(price.Value) : string.Empty;
        }

        [Browsable(false)]
        public double? LimitPrice {get;private set;}
        [DisplayName("Limit")]
        public string LimitPriceStr { get { return price2string(LimitPrice); } }

        [Browsable(false)]
        public double? ExecPrice { get; private set; }
        [DisplayName("Filled")]
        public string ExecPriceStr { get { return ExecPrice != null ? m_price_ctx.ToString(ExecPrice.Value, 1) : string.Empty; } }

        [DisplayName("Broker Order ID")]
        public string BrokerSpecificID { get; private set; }

        [Browsable(false)]
        public int OrderID { get; private set; }

        [DisplayName("OCO ID")]
        public string OCOGroupID { get; private set; }

        /// <summary>
        /// Matches Comparison&lt;Order&gt;, so List&lt;Order&gt;.Sort can use it to sort by Time,
        /// oldest first.
        /// </summary>
        public static int CompareByDT(Order left, Order right)
        {
            return left.Time.CompareTo(right.Time);
        }

        /// <summary>
        /// Identity comes from OrderTicketEx, while Equals compares BrokerSpecificID.
        /// </summary>
        [Browsable(false)]
        public string ID{ get { return MCBasedID; } }
        [Browsable(false)]
        public string MCBasedID { get; private set; }

        [Browsable(false)]
        public string BrokerBasedID { get; private set; }

        /// <summary>
        /// Equality rests on BrokerSpecificID alone, so two orders without a broker ID compare
        /// equal. GetHashCode returns 0 for both, which keeps hashing consistent with equality.
        /// </summary>
        public bool Equals(Order other)
        {
            return Equals(other.BrokerSpecificID, this.BrokerSpecificID);
        }
        public override bool Equals(object obj)
	    {
            if (ReferenceEquals(null, obj)) return false;
            // Requires an exact type match: a boxed Order is unboxed, and any other object is
            // unequal.
            if (obj.GetType() != typeof (Order)) return false;
            return Equals((Order) obj);
	    }
        public override int GetHashCode()
        {
            return null == BrokerSpecificID ? 0 : BrokerSpecificID.GetHashCode();
	    }

        private readonly PowerLanguage.TradeManager.PriceCtx m_price_ctx;

        private readonly ITC_OrderItem m_impl;

        #region INativeObject Members
        [Browsable(false)]
        public object Object { get { return m_impl; } }
        #endregion
    }

    public struct Position : IDentifiable, INativeObject
    {
        private readonly ITC_PositionItem m_impl;
        private readonly PowerLanguage.TradeManager.PriceCtx m_ps_ctx;
        public Position(ITC_PositionItem item) : this()
        {
            m_impl = item;
            var inf=(ITC_StrategyInfo)m_impl;
            // Same step derivation as Order; a PriceScale of 4 gives 0.25.
            m_ps_ctx = new PriceCtx((double)1 / (int)inf.PriceScale, 1);
            Profile = inf.BrokerName;
            Account = inf.Account;
            MCSymbol = inf.Symbol;
            BrokerSymbol = inf.BrokerSymbol;
            // Signed broker market position; its sign drives PositionStr.
            Value = m_impl.BrokerMP;
            AvgPrice = m_impl.AvgFillPrice;
            OpenPL = m_impl.BrokerOpenProfit;
            CurrencyAbbr = m_impl.CurrencyCode;

            // Joins profile, account and symbol with no separator, so "P1", "A7" and "ABC" give
            // "P1A7ABC". BrokerID uses the broker symbol in place of the platform symbol.
            ID = Profile + Account + MCSymbol;
            BrokerID = Profile + Account + BrokerSymbol;
        }

        public string Profile { get; private set; }
        public string Account { get; private set; }
        [Browsable(false)]
        public string MCSymbol { get; private set; }
        [Browsable(false)]
        public string BrokerSymbol { get; private set; }
        [DisplayName("Instrument")]
        public string SymbolStr { get { return (MCSymbol == BrokerSymbol || string.IsNullOrEmpty(BrokerSymbol)) ? 
                MCSymbol : String.Format("{0} ({1})",MCSymbol,BrokerSymbol); } }
        [DisplayName("Position")]
        public string PositionStr { get { return (0 < Value) ? "Long" : (0 > Value) ? "Short" : "Flat"; } }
        [DisplayName("Quantity")]
        public int Value { get; private set; }
        [Browsable(false)]
        public double AvgPrice { get; private set; }
        [DisplayName("Average Price")]
        public string AvgPriceStr { get { return m_ps_ctx.ToString(AvgPrice, 1); } }
        [Browsable(false)]
        public double OpenPL { get; private set; }
        [DisplayName("Open P/L")]
        public string OpenPLStr { get { return CurrencyUtils.SignByAbbr(CurrencyAbbr)+OpenPL.ToString("N"); } }

        [Browsable(false)]
        public string ID { get; private set; }
        [Browsable(false)]
        public string BrokerID { get; private set; }
        [Browsable(false)]
        public string CurrencyAbbr { get; private set; }

        public override string ToString()
        {
            return String.Format("P: {0}, A: {1}, S: {2}, Pos: {3}, AvgP: {4}, OPL: {5}",Profile,Account,SymbolStr,Value,AvgPrice,OpenPL);
        }

        #region INativeObject Members
        [Browsable(false)]
        public object Object { get { return m_impl; } }
        #endregion
    }

    public struct Account : IDentifiable
    {
        /// <summary>
        /// Null stays null; any other value must be a boxed double, or unboxing throws.
        /// </summary>
        static private double? convert(object _val)
        {
            if (_val == null)
                return null;
            return (double)_val;
        }

        /// <summary>
        /// Reads a two-dimensional array row by row, with column 0 as key and column 1 as value;
        /// null gives an empty dictionary, never null. Each cell must be a string, and a repeated
        /// key makes Add throw ArgumentException.
        /// </summary>
        static private Dictionary<string,string> convert2(object _val)
        {
            var _tmp = new Dictionary<string, string>();
            if (_val == null)
                return _tmp;

            var arr = (Array)_val;
            for (int i = 0; i < arr.GetLength(0); i++)
            {
                _tmp.Add((string)arr.GetValue(i,0),(string)arr.GetValue(i,1));
            }
            return _tmp;
        }

        public Account(ITC_AccountItem item)
            : this()
        {
            
            Profile = item.Profile;
            Name = item.AccountName;
            Balance = convert(item.Balance);
            Equity = convert(item.Equity);
            OpenPL = convert(item.OpenPL);
            BalanceInPrcnt = item.BalanceInPrcnt;
            EquityInPrcnt = item.EquityInPrcnt;
            Margin = convert(item.Margin);
            MarginAsPrcnt = convert(item.MarginAsPrcnt);
            AvailableToTrade = convert(item.AvailableToTrade);
            CurrencyAbbr = item.Currency;
            ExtAttributes = convert2(item.ExtAttributes);

            // Name comes before Profile here, the reverse of the order Position uses.
            ID = Name + Profile;
        }

        [Browsable(false)]
        public string ID { get; private set; }

        public string Profile { get; private set; }

        [DisplayName("Account")]
        public string Name { get; private set; }

        [Browsable(false)]
        public double? Balance { get; private set; }

        [Browsable(false)]
        public double? Equity { get; private set; }

        /// <summary>
        /// Missing values show "N/A". Percent values use "P" format, which multiplies by 100, so
        /// 0.25 gives roughly "25.00 %" depending on culture. Other values get the currency sign
        /// and "N" format.
        /// </summary>
        private string d2string(double? _val, bool _percent)
        {
            if (!_val.HasValue)
                return "N/A";
            var val=_val.Value;
            if (!_percent)
                return CurrencyUtils.SignByAbbr(CurrencyAbbr)+val.ToString("N");
            else
                return val.ToString("P");
        }

        [DisplayName("Balance")]
        public string BalanceStr { get { return d2string(Balance,BalanceInPrcnt); } }
        [DisplayName("Equity")]
        public string EquityStr { get { return d2string(Equity,EquityInPrcnt); } }

        /// <summary>
        /// Open P/L is always shown as money, never as a percent.
        /// </summary>
        [DisplayName("Open P/L")]
        public string OpenPLStr { get { return d2string(OpenPL,false); } }

        [Browsable(false)]
        public double? OpenPL { get; private set; }

        [Browsable(false)]
        public bool BalanceInPrcnt { get; private set; }

        [Browsable(false)]
        public bool EquityInPrcnt { get; private set; }

        [Browsable(false)]
        public double? Margin { get; private set; }

        [Browsable(false)]
        public double? MarginAsPrcnt { get; private set; }

        [Browsable(false)]
        public double? AvailableToTrade { get; private set; }

        [Browsable(false)]
        public string CurrencyAbbr { get; private set; }

        [Browsable(false)]
        public Dictionary<string, string> ExtAttributes { get; private set; }

        public override string ToString()
        {
            return String.Format("P: {0}, N: {1}, Balnc: {2}, Eqty: {3}, OPL: {4}, BalncPrcnt: {5}, EqtyInPrcnt: {6}, Mrgn: {7}, MrgnAsPrcnt: {8}, AvlblToTrade: {9}", Profile, Name, Balance, Equity, OpenPL, BalanceInPrcnt, EquityInPrcnt, Margin, MarginAsPrcnt, AvailableToTrade);
        }
    }
}
