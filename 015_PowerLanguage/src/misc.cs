/*
 * Holds the values that studies and strategies share: a chart resolution, an instrument's fixed
 * settings, the exceptions thrown while a study runs, and three bars-ago series adapters. A
 * Resolution combines a base bar type and size with a chart type and an integer-keyed attribute
 * dictionary. The Create factories fill that dictionary with fixed keys for each non-regular chart
 * type, and equality compares all four parts. Instrument is filled once through a chain of
 * constructors and derives a point value, a price step and an interop symbol record from its
 * stored numbers. Lambda, LambdaRef and ConstantObject present delegates or a fixed value as a
 * series indexed by bars ago.
 */
using System;
using System.Collections.Generic;
using ATCenterProxy.interop;


namespace PowerLanguage
{
    /// <summary>
    /// A serializable value whose identity is its chart type, base resolution type, size and
    /// attribute contents.
    /// </summary>
    [Serializable]
    public struct Resolution : IEquatable<Resolution>
    {
        /// <summary>
        /// Null until Attributes is read or assigned, so a default-constructed Resolution has no
        /// dictionary.
        /// </summary>
        private Dictionary<int, object> m_attr;

        /// <summary>
        /// Checks chart type, size and base type first, then the attribute contents, so two
        /// resolutions built separately from the same arguments are equal.
        /// </summary>
        public bool Equals(Resolution other)
        {
            return ChartType.Equals(other.ChartType) && Size == other.Size && Type.Equals(other.Type) && EqualAttribs(m_attr, other.m_attr);
        }

        /// <summary>
        /// Two nulls or the same instance are equal, but one null is not, even against an empty
        /// dictionary. Otherwise every key must be present in both and hold values that
        /// object.Equals accepts, so a boxed int 1 and a boxed double 1.0 under the same key
        /// differ.
        /// </summary>
        private static bool EqualAttribs(Dictionary<int, object> _1, Dictionary<int, object> _2)
        {
            if (Equals(_1, _2)) return true;
            if (_1 == null || _2 == null) return false;
            if (_1.Count != _2.Count) return false;

            foreach (var entry in _1)
            {
                if (!_2.ContainsKey(entry.Key)) return false;
                if (!Equals(entry.Value, _2[entry.Key])) return false;
            }
            return true;
        }

        /// <summary>
        /// Only a boxed Resolution can match; null or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is Resolution && Equals((Resolution) obj);
        }

        /// <summary>
        /// Mixes in the attribute count rather than the contents. This stays consistent with
        /// Equals, because equal attribute sets always have equal counts, and a null dictionary
        /// hashes like an empty one. Size is cast to int unchecked, so sizes above int.MaxValue
        /// wrap to negative numbers before mixing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = ChartType.GetHashCode();
                hashCode = (hashCode*397) ^ (int) Size;
                hashCode = (hashCode*397) ^ Type.GetHashCode();
                hashCode = (hashCode*397) ^ (m_attr != null ? m_attr.Count : 0);
                return hashCode;
            }
        }


        /// <summary>
        /// Both operators forward to the typed Equals, so == compares values, and neither operand
        /// can be null because Resolution is a struct.
        /// </summary>
        public static bool operator ==(Resolution left, Resolution right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Resolution left, Resolution right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Chaining to this() clears every field so the auto-properties can be set; each new
        /// resolution starts as Regular with no attribute dictionary.
        /// </summary>
        public Resolution(EResolution type, uint size) : this()
        {
            Type = type;
            Size = size;
            ChartType = ChartType.Regular;
        }

        public EResolution Type
        {
            get;
            set;
        }

        public uint Size {get; set;}
        public ChartType ChartType {get; set;}

        /// <summary>
        /// Reading creates and stores an empty dictionary when none exists. Because Resolution is a
        /// struct, that store happens only in the copy being read. Assigning null clears the field,
        /// so the next read creates a fresh dictionary.
        /// </summary>
        public Dictionary<int, object> Attributes
        {
            get { return m_attr ?? (m_attr = new Dictionary<int, object>()); }
            set { m_attr = value; }
        }

        /// <summary>
        /// Builds a point-and-figure resolution on top of the given base bars. Box size, reversal,
        /// basis and the break-on-session flag each go under their own integer key, with the basis
        /// stored as an int and the flag as 1 or 0.
        /// </summary>
        public static Resolution CreatePointAndFigure(
            EResolution based_res_type,
            uint based_res_size,
            double box_size,
            int reversal,
            PointAndFigureBasis _basis,
            bool break_on_session
            )
        {
            return new Resolution(based_res_type, based_res_size)
                       {
                           ChartType = ChartType.PointAndFigure, 
                           Attributes = new Dictionary<int, object>
                                            {
                                                {
                                                    1087, box_size
                                                },
                                                {
                                                    1088, reversal
                                                },
                                                {
                                                    1089, (int) _basis
                                                },
                                                {
                                                    1098, break_on_session ? 1 : 0
                                                }
                                            }
                       };
        }

        /// <summary>
        /// Stores the reversal type as an int, both reversal amounts as doubles and the session
        /// flag as 1 or 0. Attributes are compared as boxed objects, so any code that reads or
        /// writes these keys must use the same types for two resolutions to stay equal.
        /// </summary>
        public static Resolution CreateKagi(  
            EResolution based_res_type,
            uint based_res_size,
            KagiReversalType Type, 
            double Reversal, 
            double ReversalAsPercent, 
            bool break_on_session
            )
        {
            return new Resolution(based_res_type, based_res_size)
                       {
                           ChartType = ChartType.Kagi,
                           Attributes = new Dictionary<int, object>
                                            {
                                                {
                                                    1094, (int) Type
                                                },
                                                {
                                                    1093, Reversal
                                                },
                                                {
                                                    1095, ReversalAsPercent
                                                },
                                                {
                                                    1098, break_on_session ? 1 : 0
                                                }
                                            }
                       };
        }

        /// <summary>
        /// Stores the box size as a double and the box-size type as an int. The three display flags
        /// and the session flag each become their own 1-or-0 entry, so six attributes are stored in
        /// all.
        /// </summary>
        public static Resolution CreateRenko(    
            EResolution based_res_type,
            uint based_res_size,
            RenkoBoxSizeType Type, 
            double BoxSize, 
            bool break_on_session,
            bool show_fantom_bars,
            bool show_wick,
            bool show_real_open
            )
        {
            return new Resolution(based_res_type, based_res_size)
                       {
                           ChartType = ChartType.Renko,
                           Attributes = new Dictionary<int, object>
                                            {
                                                {
                                                    1091, (double) BoxSize
                                                },
                                                {
                                                    1109, (int) Type
                                                },
                                                {
                                                    1106, show_fantom_bars ? 1 : 0
                                                },
                                                {
                                                    1107, show_wick ? 1 : 0
                                                },
                                                {
                                                    1108, show_real_open ? 1 : 0
                                                },
                                                {
                                                    1098, break_on_session ? 1 : 0
                                                }
                                            }
                       };
        }

        /// <summary>
        /// Stores only the line count and the session flag, both as ints, with the count kept
        /// exactly as passed.
        /// </summary>
        public static Resolution CreateLineBreak(EResolution based_res_type, uint based_res_size, int line_break_count, bool break_on_session)
        {
            return new Resolution(based_res_type, based_res_size)
            {
                ChartType = ChartType.LineBreak,
                Attributes = new Dictionary<int, object>
                                            {
                                                {
                                                    1092, (int) line_break_count
                                                },
                                                {
                                                    1098, break_on_session ? 1 : 0
                                                }
                                            }
            };
        }

        /// <summary>
        /// The session flag is the only attribute, yet it still gives the result a non-null
        /// dictionary. That matters for equality, because EqualAttribs treats a null dictionary and
        /// a non-null one as different.
        /// </summary>
        public static Resolution CreateHeikinAshi(EResolution based_res_type, uint based_res_size, bool break_on_session)
        {
            return new Resolution(based_res_type, based_res_size)
            {
                ChartType = ChartType.HeikinAshi,
                Attributes = new Dictionary<int, object>
                                            {
                                                {
                                                    1098, break_on_session ? 1 : 0
                                                }
                                            }
            };
        }

        /// <summary>
        /// Unlike the other factories this takes no break-on-session argument, so that key is
        /// absent. The cumulative delta type, the footprint type and the percentage flag are stored
        /// instead.
        /// </summary>
        public static Resolution CreateFootPrint(
            EResolution based_res_type, 
            uint based_res_size,
            CumulativeDeltaChartType cum_delta_chart_type, 
            FootPrintChartType foot_print_chart_type, 
            bool disp_as_percentage
            )
        {
            return new Resolution(based_res_type, based_res_size)
            {
                ChartType = ChartType.FootPrint,
                Attributes = new Dictionary<int, object>
                                            {
                                                {
                                                    1130, (int) cum_delta_chart_type
                                                },
                                                {
                                                    1120, (int) foot_print_chart_type
                                                },
                                                {
                                                    1122, disp_as_percentage ? 1 : 0
                                                }
                                            }
            };
        }

        /// <summary>
        /// Stores the cumulative delta type under the same key that CreateFootPrint uses. The two
        /// results still differ in ChartType and in which other keys they carry.
        /// </summary>
        public static Resolution CreateCumulativeDelta(EResolution based_res_type, uint based_res_size, CumulativeDeltaChartType cum_delta_chart_type,bool break_on_session)
        {
            return new Resolution(based_res_type, based_res_size)
            {
                ChartType = ChartType.CumulativeDelta,
                Attributes = new Dictionary<int, object>
                                            {
                                                {
                                                    1130, (int) cum_delta_chart_type
                                                },
                                                {
                                                    1098, break_on_session ? 1 : 0
                                                }
                                            }
            };
        }
    }

    /// <summary>
    /// Every setter is private, so an instrument's values come only from its constructors.
    /// </summary>
    public sealed class Instrument : IInstrumentSettings
    {
        /// <summary>
        /// The two longer overloads chain to this one, so any new field must be set here or in an
        /// overload. Built through this overload, TimeZone, QuoteField and SessionName keep their
        /// defaults. Request, BVO, Margin and CurrencyCode stay default unless the longest overload
        /// is used.
        /// </summary>
        public Instrument(
            string name,
            string exchange,
            string root,
            string description,
            DateTime expirationDate,
            DateTime expirationDateFromVendor,
            double priceScale,
            double bigPointValue,
            double minMove,
            Resolution resolution,
            double dailyLimit,
            string datafeed,
            ESymbolCategory category,
            double strikePrice,
            OptionType optionType, 
            long _price_scale_type
            )
        {
            OptionType = optionType;
            StrikePrice = strikePrice;
            Name = name;
            Exchange = exchange;
            Root = root;
            Description = description;
            Expiration = expirationDate;
            ExpirationFromVendor = expirationDateFromVendor;
            PriceScale = priceScale;
            BigPointValue = bigPointValue;
            MinMove = minMove;
            Resolution = resolution;
            DailyLimit = dailyLimit;
            DataFeed = datafeed;
            Category = category;
            PriceScaleType = _price_scale_type;
        }

        public Instrument(
            string name,
            string exchange,
            string root,
            string description,
            DateTime expirationDate,
            DateTime expirationDateFromVendor,
            double priceScale,
            double bigPointValue,
            double minMove,
            Resolution resolution,
            double dailyLimit,
            string datafeed,
            ESymbolCategory category,
            RequestTimeZone _tz, 
            RequestQuoteField _qf,
            string _sn, 
            double strikePrice, 
            OptionType optionType, 
            long _price_scale_type
            )
            : this(
                name,
                exchange,
                root,
                description,
                expirationDate,
                expirationDateFromVendor,
                priceScale,
                bigPointValue,
                minMove,
                resolution,
                dailyLimit,
                datafeed,
                category,
                strikePrice,
                optionType, 
                _price_scale_type
                )
        {
            // These request values are set after the chained constructor has filled the symbol
            // fields.
            TimeZone = _tz;
            QuoteField = _qf;
            SessionName = _sn;
        }

        public Instrument(string name, string exchange, string root, string description,
            DateTime expirationDate, DateTime expirationDateFromVendor, double priceScale, double bigPointValue,
            double minMove, Resolution resolution, double dailyLimit, string datafeed, ESymbolCategory category, 
            RequestTimeZone _tz, RequestQuoteField _qf, string _sn, DataRequest _req, double strikePrice, OptionType optionType, 
            BuildVolumeOn _BVO, double _margin, long _currency_code, long _price_scale_type) : this(name, exchange, root, description, 
            expirationDate, expirationDateFromVendor, priceScale, bigPointValue, minMove, resolution, dailyLimit, datafeed, 
            category, _tz, _qf, _sn, strikePrice, optionType, _price_scale_type)
        {
            Request = _req;
            BVO = _BVO;
            Margin = _margin;
            // The long code is first narrowed to int, which in the default unchecked context keeps
            // only its low 32 bits. The result is then cast to the enum without checking that the
            // value is defined.
            CurrencyCode = (MTPA_MCSymbolCurrency)(int)_currency_code;
        }

        public string Name { get; private set; }

        public string DataFeed { get; private set; }

        public ESymbolCategory Category { get; private set; }

        public string Exchange { get; private set; }
        public string Root { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// Futures or options expiration date
        /// </summary>
        public DateTime Expiration { get; private set; }


        public DateTime ExpirationFromVendor { get; private set; }

        public RequestTimeZone TimeZone { get; private set; }

        public RequestQuoteField QuoteField { get; private set; }

        public string SessionName { get; private set; }

        public double StrikePrice { get; private set; }

        public OptionType OptionType { get; private set; }

        public DataRequest Request { get; private set; }

        public BuildVolumeOn BVO { get; private set; }

        public double Margin { get; private set; }
        public double PriceScale { get; private set; }
        /// <summary>
        /// For example, a BigPointValue of 50 and a PriceScale of 0.01 give 0.5.
        /// </summary>
        public double PointValue { get { return BigPointValue * PriceScale; } }
        /// <summary>
        /// For example, a PriceScale of 0.01 and a MinMove of 25 give 0.25.
        /// </summary>
        public double PriceStep { get { return PriceScale * MinMove; } }
        public double BigPointValue { get; private set; }
        public double MinMove { get; private set; }

        public Resolution Resolution { get; private set; }
        public double DailyLimit { get; private set; }

        /// <summary>
        /// Builds a new interop record from the stored fields on every read. The int cast truncates
        /// MinMove toward zero, so 2.7 becomes 2. Strike, option type and margin are not copied
        /// into the record.
        /// </summary>
        public MTPA_MCSymbolInfo2 ASymbolInfo2
        {
            get
            {
                return new MTPA_MCSymbolInfo2
                           {
                               BigPointValue = BigPointValue,
                               MinMove = (int) MinMove,
                               PriceScale = PriceScale,
                               SymbolCategory = (MTPA_MCSymbolCategories)Category,
                               SymbolDescription = Description,
                               SymbolExchange = Exchange,
                               SymbolName = Name,
                               SymbolRoot = Root,
                               SymbolExpiry = Expiration,
                               SymbolCurrency = CurrencyCode
                           };
            }
        }

        public MTPA_MCSymbolCurrency CurrencyCode { get; private set; }

        public long PriceScaleType { get; private set; }
    }

    /// <summary>
    /// The root of the exceptions raised while a study runs; the protected serialization
    /// constructor lets derived types round-trip through a formatter.
    /// </summary>
    [Serializable]
    public class ExecuteStudyException : ApplicationException
    {
        public ExecuteStudyException()
        {
        }

        public ExecuteStudyException(string message)
            : base(message)
        {
        }

        public ExecuteStudyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ExecuteStudyException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class WrongDataNumberException : ExecuteStudyException
    {
        public int DataStreamNumber { get; set; }
        /// <summary>
        /// The message includes the requested number: for example, 3 gives "Data stream with number
        /// 3 doesn't exist".
        /// </summary>
        public WrongDataNumberException(int dataStreamNumber)
            : base(string.Format("Data stream with number {0} doesn't exist", dataStreamNumber))
        {
            DataStreamNumber = dataStreamNumber;
        }

        /// <summary>
        /// Reads the value under the same name that GetObjectData writes. GetInt32 throws if the
        /// names ever differ.
        /// </summary>
        protected WrongDataNumberException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            DataStreamNumber = info.GetInt32("DataStreamNumber");
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("DataStreamNumber", DataStreamNumber);
        }
    }

    [Serializable]
    public class BarsBackException : ExecuteStudyException
    {
        public int BarsBack { get; set; }

        /// <summary>
        /// Only the count is stored; the message is the base class's default one, since no text is
        /// passed up.
        /// </summary>
        public BarsBackException(int barsBack)
        {
            BarsBack = barsBack;
        }

        protected BarsBackException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            BarsBack = info.GetInt32("BarsBack");
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("BarsBack", BarsBack);
        }
    }

    [Serializable]
    public class WrongInputFormatException : ExecuteStudyException
    {
        /// <summary>
        /// The message names the input property that was rejected.
        /// </summary>
        public WrongInputFormatException(string propName) : base(string.Format("The property {0} with attribute \"InputAttribute\" must be a primitive type or System.String and must have public getter and public setter", propName))
        {
        }

        protected WrongInputFormatException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class DrawingObjectException : ExecuteStudyException
    {
        public int Error { get; private set; }

        /// <summary>
        /// Protected, so only the text, trend line and arrow subclasses create it. The message is
        /// built from the code before the base constructor runs, which is why the lookup is a
        /// static method.
        /// </summary>
        protected DrawingObjectException(int errCode)
            : base(error_code2string(errCode))
        {
            Error = errCode;
        }

        protected DrawingObjectException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            Error = info.GetInt32("Error");
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Error", Error);
        }

        /// <summary>
        /// Codes -2 through -12 and -112 have their own messages. Any other code, including -1 and
        /// every positive value, yields "Unknown error".
        /// </summary>
        private static string error_code2string(int errorCode)
        {
            switch (errorCode)
            {
                case -2:
                    return "The object identifier was invalid";
                case -3:
                    return "The data stream number passed to the function was invalid.";
                case -4:
                    return "The value passed to a set property was invalid.";
                case -5:
                    return "The beginning and ending points were the same.";
                case -6:
                    return "The function was unable to load the default values for the tool.";
                case -7:
                    return "Unable to add the object. Possibly due to an out of memory condition.";
                case -8:
                    return "Invalid pointer.";
                case -9:
                    return "Previous failure.";
                case -10:
                    return "Too many trendline objects on the chart.";
                case -11:
                    return "Too many text objects on the chart.";
                case -12:
                    return "Out of memory error.";
                case -112:
                    return "Drawing object cannot be added during strategy optimization process.";
                default:
                    return "Unknown error";
            }
        }
    }

    [Serializable]
    public class TextObjectException : DrawingObjectException
    {
        public TextObjectException(int errCode) : base(errCode)
        {
        }

        protected TextObjectException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class TrendLineObjectException : DrawingObjectException
    {
        public TrendLineObjectException(int errCode) : base(errCode)
        {
        }

        protected TrendLineObjectException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class ArrowObjectException : DrawingObjectException
    {
        public ArrowObjectException(int errCode)
            : base(errCode)
        {
        }

        protected ArrowObjectException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class WrongContextException : ExecuteStudyException
    {
        /// <summary>
        /// Both constructors are protected, so this type is only ever thrown as one of its
        /// subclasses, such as StrategyOnlyKeywordException.
        /// </summary>
        protected WrongContextException(string message) : base(message)
        {
        }

        protected WrongContextException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class StrategyOnlyKeywordException : WrongContextException
    {
        public StrategyOnlyKeywordException()
            : base("Don't use strategy keywords outside of strategy")
        {
        }

        protected StrategyOnlyKeywordException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class StudyRuntimeException : ExecuteStudyException
    {
        public StudyRuntimeException(string errorMsg) : base(errorMsg)
        {
        }

        protected StudyRuntimeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class SymbolNotFoundException : ExecuteStudyException
    {
        public SymbolNotFoundException(string errorMsg)
            : base(errorMsg)
        {
        }

        protected SymbolNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class SessionNotFoundException : ExecuteStudyException
    {
        public SessionNotFoundException(string errorMsg)
            : base(errorMsg)
        {
        }

        protected SessionNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Every index read calls the delegate with the bars-ago value. Nothing is cached, so each read
    /// returns whatever the delegate computes at that moment.
    /// </summary>
    public sealed class Lambda<T> : ISeries<T>
    {
        private readonly GetLambda<T> m_expr;
        public Lambda(GetLambda<T> expr)
        {
            m_expr = expr;
            // The throw stops construction, so no instance with a null delegate is ever returned,
            // even though the check follows the assignment.
            if(ReferenceEquals(null, m_expr)) throw new ArgumentNullException();
        }

        public T this[int barsAgo]
        {
            get { return m_expr.Invoke(barsAgo); }
        }

        public T Value
        {
            get { return this[0]; }
        }
    }

    /// <summary>
    /// The getter serves every bars-ago read. The setter receives only the new value and never an
    /// index.
    /// </summary>
    public sealed class LambdaRef<T> : IVar<T>
    {
        private readonly GetLambda<T> m_getter;
        private readonly SetLambda<T> m_setter;

        public LambdaRef(GetLambda<T> getExpression, SetLambda<T> setExpression)
        {
            m_getter = getExpression;
            if (ReferenceEquals(null, m_getter)) throw new ArgumentNullException();

            m_setter = setExpression;
            if (ReferenceEquals(null, m_setter)) throw new ArgumentNullException();
        }

        public T this[int barsAgo]
        {
            get { return m_getter.Invoke(barsAgo); }
        }

        /// <summary>
        /// Value is reachable only through IVar&lt;T&gt; or ISeries&lt;T&gt;, because both
        /// implementations are explicit; both read index 0.
        /// </summary>
        T IVar<T>.Value
        {
            get { return this[0]; }
            set { m_setter.Invoke(value); }
        }

        T IVar<T>.DefaultValue
        {
            set{} //empty - no default value for this object
        }

        T ISeries<T>.Value
        {
            get { return this[0]; }
        }

        /// <summary>
        /// The lifecycle hooks do nothing because this object keeps no state of its own; everything
        /// it reads and writes goes through the two delegates.
        /// </summary>
        void IVariablesControl.Initialize(){}

        void IVariablesControl.CloseBar(){}

        void IVariablesControl.Recovery(){}
    }

    /// <summary>
    /// barsAgo is ignored, so every index, including negative ones, returns the value given at
    /// construction.
    /// </summary>
    public sealed class ConstantObject<T>:ISeries<T>
    {
        private readonly T m_value;

        public ConstantObject(T value)
        {
            m_value = value;
        }

        public T this[int barsAgo]
        {
            get
            {
                return Value;
            }
        }

        public T Value
        {
            get
            {
                return m_value;
            }
        }
    }
}
