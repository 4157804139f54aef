/*
 * Maps a charting-platform symbol, its category and requested field onto a market data server's
 * symbol name and request strings, and keeps the result as an immutable value. The constructor
 * does all the work once. It strips any dash suffix and resolves the server name by a two-pass
 * lookup in the supplied symbol table. It then decides whether the contract is continuous, builds
 * a root, reads a price step and its digit count, classifies the real-time type and status, and
 * prebuilds the tick, minute and daily request strings. The static helpers can also be called on
 * their own without building an instance.
 */
using System;
using System.Collections.Generic;

namespace ElsaVia.fenviviaBase
{
    /// <summary>
    /// Represents symbols on the cube side
    /// </summary>
    internal struct Instrument
    {
        /// <summary>
        /// Upper-cased input symbol, dash suffix included; it is what Name returns and what Equals
        /// compares.
        /// </summary>
        private readonly string _symbolName;
        private readonly Exchange _exchange;
        /// <summary>
        /// Comes from Utils.GetConnectionID for the exchange name; connection 1 is special-cased
        /// below, getting no service prefix and 'F' instead of 'R' in request strings.
        /// </summary>
        private readonly int _connectionID;
        /// <summary>
        /// After construction this holds the same text as _CubeHSymbolName; the first-pass lookup
        /// result survives only inside _CubeHSymbolRoot.
        /// </summary>
        private readonly string _CubeSymbolName;
        private readonly string _CubeHSymbolName;
        /// <summary>
        /// Second-to-last dot segment of the second-pass name joined to a month part; the
        /// constructor decides which month part is used.
        /// </summary>
        private readonly string _CubeHSymbolRoot;
        /// <summary>
        /// SymbolType from SymbolTypeForRT stored as a short; exposed as Type and matched by
        /// IsMyData.
        /// </summary>
        private readonly short _field;
        /// <summary>
        /// Status SymbolType derived from the category, stored as a short; CategoryAsChar turns it
        /// back into a letter.
        /// </summary>
        private readonly short _status;
        private readonly IxteTo.DataFeeds.SymbolCategory _category;
        private readonly IxteTo.DataFeeds.Field _originalField;
        /// <summary>
        /// Prebuilt tick, minute and daily request strings. Each may hold the literal "Unsupported
        /// Symbol", because GetCubeHString returns that text instead of throwing.
        /// </summary>
        private readonly string _CubeHTString;
        private readonly string _CubeHMString;
        private readonly string _CubeHDString;
        private readonly bool _isMinFromTick;
        /// <summary>
        /// Computed once from the ToString text, so it covers category and original field as well
        /// as name, type and exchange name.
        /// </summary>
        private readonly int _HashCode;
        /// <summary>
        /// Dash suffix from ExtractSymbolName(1, ...), or a single space when the symbol has no
        /// dash; every switch below treats " " as the plain symbol.
        /// </summary>
        private readonly string _extName;
        /// <summary>
        /// Reciprocal of the value after '|' in the table entry, or 1 when there is none or it is
        /// zero; _tpplength is the character count of that value.
        /// </summary>
        private readonly double _tpp;
        private readonly int _tpplength;
        private readonly string _vendor;
        private readonly bool _iscontinuefutures;
        
        /// <summary>
        /// All fields are readonly, so every value is set here in dependency order. The suffix and
        /// server names come before the root, the final name before the step lookup, and _field and
        /// _status before the request strings and hash. An unsupported category or field throws
        /// ArgumentException from SymbolTypeForRT before any request string is built.
        /// </summary>
        public Instrument(string symbolName, IxteTo.DataFeeds.SymbolCategory category, IxteTo.DataFeeds.Field field, Exchange exchange, Dictionary<string, string> cubesymbollist, bool isminfromtick, string vendor)
        {
                // All lookups, equality checks and the hash use this upper-cased text.
                _symbolName = symbolName.ToUpper();
                _extName = ExtractSymbolName(1,_symbolName);
                _exchange = exchange;
                _connectionID = Utils.GetConnectionID(_exchange.ExchangeName);
                _vendor = vendor;
                // The name is mapped twice: the first pass turns the input into a server name, and
                // feeding that result back through the table applies any mapping defined for it. A
                // result that is not a key and matches neither month pattern comes back unchanged.
                _CubeSymbolName = GetCubeSymbolName(_symbolName, cubesymbollist);
                _CubeHSymbolName = GetCubeSymbolName(_CubeSymbolName, cubesymbollist);
                // Both names are split on '.' once so the root can be assembled from their
                // segments.
                string[] _cubenamearry = _CubeSymbolName.Split('.');
                string[] cubehnamearry = _CubeHSymbolName.Split('.');
                // Equal when the first lookup left the input unchanged: it had no dash suffix, and
                // either it is not a key and matches no month pattern, or it is a key mapped to
                // itself. Such a symbol is treated as continuous.
                if (_symbolName == _CubeSymbolName)
                {
                    _iscontinuefutures = true;
                    // Root example: first name "A.B.C" and second name "X.ROOT.C" give "ROOT" +
                    // "C" = "ROOTC"; with too few segments the whole first name is the root.
                    if (_cubenamearry.Length > 1 && cubehnamearry.Length > 2)
                        _CubeHSymbolRoot = cubehnamearry[cubehnamearry.Length - 2] + _cubenamearry[_cubenamearry.Length - 1];
                    else
                        _CubeHSymbolRoot = _CubeSymbolName;
                }
                else
                {
                    // A first-pass name with three or more segments is judged by its last segment.
                    // A number below 12 marks a continuous contract; anything else, such as a
                    // four-digit 2403, marks a dated one.
                    if (_CubeSymbolName.Split('.').Length > 2)
                    {
                        var parts = _CubeSymbolName.Split('.');
                        if (ParseUtils.Toint(parts[_CubeSymbolName.Split('.').Length - 1]) < 12)
                        {
                            _iscontinuefutures = true;
                            if (_cubenamearry.Length > 1 && cubehnamearry.Length > 2)
                                _CubeHSymbolRoot = cubehnamearry[cubehnamearry.Length - 2] + _cubenamearry[_cubenamearry.Length - 1];
                            else
                                _CubeHSymbolRoot = _CubeSymbolName;
                        }
                        else
                        {
                            _iscontinuefutures = false;
                            // Dated contract: the second name's last segment goes through
                            // ParseUtils.yymm2xyy and is appended to its second-to-last segment.
                            if (cubehnamearry.Length > 2)
                                _CubeHSymbolRoot = cubehnamearry[cubehnamearry.Length - 2] + ParseUtils.yymm2xyy((cubehnamearry[cubehnamearry.Length - 1]));
                            else
                                _CubeHSymbolRoot = _CubeSymbolName;
						}
                    }
                    else
                    {
                        // Names with two or fewer dot segments are always treated as dated, with
                        // the same root rule as above.
                        _iscontinuefutures = false;
                        if (cubehnamearry.Length > 2)
                            _CubeHSymbolRoot = cubehnamearry[cubehnamearry.Length - 2] + ParseUtils.yymm2xyy((cubehnamearry[cubehnamearry.Length - 1]));
                        else
                            _CubeHSymbolRoot = _CubeSymbolName;
					}
				}
                // From here on both name fields hold the second-pass name, so CubeSymbolName,
                // IsMyData and the step lookup all use it.
                _CubeSymbolName = _CubeHSymbolName;
                // The step lookup needs an exact key, so a final name that is not itself a key
                // gets a step of 1 and a length of 1.
                _tpp = GetCubeSymbolTpp(_CubeSymbolName, cubesymbollist, out _tpplength);
                _category = category;
                _originalField = field;
                // The dash suffix wins over the field, so a future "TX-B1" becomes FutureBA even
                // when the field is trade.
                _field = (short)SymbolTypeForRT(_extName, _category, _originalField);
                // Throws for any category outside stock, index, future and the three option kinds.
                _status = (short)SymbolTypeStatusFromCategory(_category);
                // All three strings take their suffix from the upper-cased input and put the
                // second-pass name after 011=.
                _CubeHTString = GetCubeHString(_connectionID,_symbolName, _CubeHSymbolName, _category, IxteTo.DataFeeds.Resolution.eR_TICK, field);
                _CubeHMString = GetCubeHString(_connectionID,_symbolName, _CubeHSymbolName, _category, IxteTo.DataFeeds.Resolution.eR_MINUTE, field);
                _CubeHDString = GetCubeHString(_connectionID,_symbolName, _CubeHSymbolName, _category, IxteTo.DataFeeds.Resolution.eR_DAY, field);
                _isMinFromTick = isminfromtick;
                // The hash is built from the same text that ToString returns.
                _HashCode = (_symbolName + "; " + _field + "; " + _category + "; " + _originalField + ";" + _exchange.ExchangeName + ";").GetHashCode();
        }
       
        public override string ToString()
        {
            return _symbolName + "; " + _field + "; " + _category + "; " + _originalField + ";" + _exchange.ExchangeName + ";";
        }

        public short Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Only eF_TRADE selects the trade type; bid, ask and every other field get bidOrAsk.
        /// </summary>
        private static SymbolType SelectBidAskOrTrade(IxteTo.DataFeeds.Field field, SymbolType bidOrAsk, SymbolType trade)
        {
            switch (field)
            {
                case IxteTo.DataFeeds.Field.eF_TRADE:
                    return trade;
                default:
                    return bidOrAsk;
            }
        }

        /// <summary>
        /// All three option categories share OptionStatus; any other category, eSC_CURROPTION
        /// included, throws ArgumentException.
        /// </summary>
        public static SymbolType SymbolTypeStatusFromCategory(IxteTo.DataFeeds.SymbolCategory category)
        {
            switch (category)
            {
                case IxteTo.DataFeeds.SymbolCategory.eSC_STOCK:
                    return SymbolType.StockStatus;
                case IxteTo.DataFeeds.SymbolCategory.eSC_INDEX:
                    return SymbolType.IndexStatus;
                case IxteTo.DataFeeds.SymbolCategory.eSC_FUTURE:
                    return SymbolType.FutureStatus;
                case IxteTo.DataFeeds.SymbolCategory.eSC_FUTUREOPTION:
                case IxteTo.DataFeeds.SymbolCategory.eSC_STOCKOPTION:
                case IxteTo.DataFeeds.SymbolCategory.eSC_INDEXOPTION:
                    return SymbolType.OptionStatus;
                default:
                    throw new ArgumentException("Unsupported category");
            }
        }

        /// <summary>
        /// Goes category → status → letter with the connection-independent table, so futures always
        /// give 'F' here.
        /// </summary>
        public static char GetCategoryAsChar(IxteTo.DataFeeds.SymbolCategory category)
        {
            return GetCategoryAsChar((short)SymbolTypeStatusFromCategory(category));
        }

        /// <summary>
        /// Chooses the type from category and field alone and ignores any dash suffix; indexes
        /// always get IndexPrice whatever the field.
        /// </summary>
        private static SymbolType SymbolTypeFromParams(IxteTo.DataFeeds.SymbolCategory category, IxteTo.DataFeeds.Field field)
        {
            switch (category)
            {
                case IxteTo.DataFeeds.SymbolCategory.eSC_STOCK:
                    return SelectBidAskOrTrade(field, SymbolType.StockBA, SymbolType.StockRT);
                case IxteTo.DataFeeds.SymbolCategory.eSC_INDEX:
                    return SymbolType.IndexPrice;
                case IxteTo.DataFeeds.SymbolCategory.eSC_FUTURE:
                    return SelectBidAskOrTrade(field, SymbolType.FutureBA, SymbolType.FutureRT);
                case IxteTo.DataFeeds.SymbolCategory.eSC_FUTUREOPTION:
                case IxteTo.DataFeeds.SymbolCategory.eSC_STOCKOPTION:
                case IxteTo.DataFeeds.SymbolCategory.eSC_INDEXOPTION:
                    return SelectBidAskOrTrade(field, SymbolType.OptionBA, SymbolType.OptionRT);
                default:
                    throw new ArgumentException("Unsupported category");
            }
        }

        /// <summary>
        /// The suffix is checked first, and a listed suffix decides the type outright; otherwise
        /// the bid/ask or trade field decides, and anything else throws. For a future, "BO" gives
        /// FutureOrder, "UV" gives FutureRT and "A3" gives FutureBA.
        /// </summary>
        private static SymbolType SymbolTypeForRT(string extName, IxteTo.DataFeeds.SymbolCategory category, IxteTo.DataFeeds.Field field)
        {
            switch (category)
            {
                case IxteTo.DataFeeds.SymbolCategory.eSC_FUTURE:
                    switch (extName)
                    {
                        case "BO":
                        case "BV":
                        case "AO":
                        case "AV":
                            return SymbolType.FutureOrder;
                        case "TB":
                        case "TA":
                        case "UV":
                        case "DV":
                            return SymbolType.FutureRT;
                        case "B1":
                        case "B2":
                        case "B3":
                        case "B4":
                        case "B5":
                        case "A1":
                        case "A2":
                        case "A3":
                        case "A4":
                        case "A5":
                            return SymbolType.FutureBA;
                        default:
                            // No listed suffix, the plain " " included: the field decides, and
                            // fields other than bid, ask or trade throw.
                            switch (field)
                            {
                                case IxteTo.DataFeeds.Field.eF_BID:
                                case IxteTo.DataFeeds.Field.eF_ASK:
                                    return SymbolType.FutureBA;
                                case IxteTo.DataFeeds.Field.eF_TRADE:
                                    return SymbolType.FutureRT;
                                default:
                                    throw new ArgumentException("Unsupported category");
                            }
                    }
                // Stocks recognise only the five bid and five ask level suffixes; everything else
                // falls to the field test.
                case IxteTo.DataFeeds.SymbolCategory.eSC_STOCK:
                    switch (extName)
                    {
                        case "B1":
                        case "B2":
                        case "B3":
                        case "B4":
                        case "B5":
                        case "A1":
                        case "A2":
                        case "A3":
                        case "A4":
                        case "A5":
                            return SymbolType.StockBA;
                        default:
                            switch (field)
                            {
                                case IxteTo.DataFeeds.Field.eF_BID:
                                case IxteTo.DataFeeds.Field.eF_ASK:
                                    return SymbolType.StockBA;
                                case IxteTo.DataFeeds.Field.eF_TRADE:
                                    return SymbolType.StockRT;
                                default:
                                    throw new ArgumentException("Unsupported category");
                            }
                    }
                // Indexes recognise the listed order suffixes. Any other suffix, plain included,
                // is accepted only with the trade field, so an index asked for bid or ask throws.
                case IxteTo.DataFeeds.SymbolCategory.eSC_INDEX:
                    switch (extName)
                    {
                        case "BOLU":
                        case "AOLU":
                        case "BVLU":
                        case "AVLU":
                        case "BOLD":
                        case "AOLD":
                        case "BVLD":
                        case "AVLD":
                        case "SBO":
                        case "SAO":
                        case "SBV":
                        case "SAV":
                        case "SBOLU":
                        case "SAOLU":
                        case "SBVLU":
                        case "SAVLU":
                        case "SBOLD":
                        case "SAOLD":
                        case "SBVLD":
                        case "SAVLD":
                            return SymbolType.IndexOrder;
                        default:
                            if (field == IxteTo.DataFeeds.Field.eF_TRADE)
                            {
                                return SymbolType.IndexPrice;
                            }
                            break;
                    }
                    throw new ArgumentException("Unsupported category");
                // The option categories follow the same suffix and field rules as futures, with
                // the Option types.
                case IxteTo.DataFeeds.SymbolCategory.eSC_FUTUREOPTION:
                case IxteTo.DataFeeds.SymbolCategory.eSC_STOCKOPTION:
                case IxteTo.DataFeeds.SymbolCategory.eSC_INDEXOPTION:
                    switch (extName)
                    {
                        case "BO":
                        case "BV":
                        case "AO":
                        case "AV":
                            return SymbolType.OptionOrder;
                        case "TB":
                        case "TA":
                        case "UV":
                        case "DV":
                            return SymbolType.OptionRT;
                        case "B1":
                        case "B2":
                        case "B3":
                        case "B4":
                        case "B5":
                        case "A1":
                        case "A2":
                        case "A3":
                        case "A4":
                        case "A5":
                            return SymbolType.OptionBA;
                        default:
                            switch (field)
                            {
                                case IxteTo.DataFeeds.Field.eF_BID:
                                case IxteTo.DataFeeds.Field.eF_ASK:
                                    return SymbolType.OptionBA;
                                case IxteTo.DataFeeds.Field.eF_TRADE:
                                    return SymbolType.OptionRT;
                                default:
                                    throw new ArgumentException("Unsupported category");
                            }
                    }
                default:
                    throw new ArgumentException("Unsupported category");
            }
        }

        /// <summary>
        /// Type 0 strips the last dash segment: "TXF-B1" → "TXF", "A-B-C" → "A-B". Type 1 returns
        /// that last segment, "TXF-B1" → "B1", or a single space when there is no dash. Any other
        /// type returns the input unchanged.
        /// </summary>
        public static string ExtractSymbolName(int type,string symbolName)
        {
            if (type == 0)
            {
                string[] parts = symbolName.Split('-');
                if (parts.Length > 1)
                    symbolName = symbolName.Substring(0, symbolName.Length-parts[parts.Length-1].Length-1);                
            }
            else if (type == 1)
            {
                string[] parts = symbolName.Split('-');
                // Split returns the whole string as its only element when there is no dash, which
                // is how the no-suffix case is detected.
                if (parts[0] == symbolName)
                    symbolName = " ";
                else
                    symbolName = parts[parts.Length - 1];
            }
            return symbolName;            
        }
        /// <summary>
        /// Prefixes the result of ConnectionParams.GetServiceID and a dot, unless the connection is
        /// 1 or the first dot segment is "M", "P" or "R". It then does the plain lookup. With
        /// connection 2, "TXF1" becomes the service ID, a dot and "TXF1" before lookup.
        /// </summary>
        public static string GetCubeSymbolName(string symbolName, Dictionary<string, string> cubesymbollist, int connectionID, string venderID)
        {
            string[] ssplit = symbolName.Split('.');
            if ((connectionID != 1)&&(ssplit[0] != "M") && (ssplit[0] != "P") && (ssplit[0] != "R"))            
                symbolName = string.Format("{0}.{1}", ConnectionParams.GetServiceID(false, connectionID, venderID), symbolName);
         
            return GetCubeSymbolName(symbolName, cubesymbollist);
        }
        /// <summary>
        /// Tries an exact key first. It then tries a month-code contract mapped through the root's
        /// "1" entry, then a four-digit month mapped the same way. A name matching none of these
        /// comes back with only its dash suffix removed.
        /// </summary>
        public static string GetCubeSymbolName(string symbolName, Dictionary<string, string> cubesymbollist)
        {
            // The dash suffix is ignored for lookup, so "TXF-B1" resolves like "TXF".
            symbolName = ExtractSymbolName(0, symbolName);            
            string value;
            if (!cubesymbollist.TryGetValue(symbolName, out value))
            {
                // Month-code pattern: the last two characters parse to a positive number and the
                // third-from-last passes Utils.CheckMonthCode. "ESZ24" tests "24" and "Z", then
                // looks up "ES1".
                if (symbolName.Length > 2 && ParseUtils.Toint(symbolName.Substring(symbolName.Length - 2)) > 0 && Utils.CheckMonthCode(symbolName.Substring(symbolName.Length - 3, 1)))
                {
                    if (cubesymbollist.TryGetValue(symbolName.Substring(0, symbolName.Length - 3) + "1", out value))
                    {                        
                        // A root entry without '|' loses its final character; one with '|' loses
                        // the four-digit month before it and the tick step after it.
                        if (value.Split('|').Length == 1)
                        {
                            // Drops the entry's final character and appends ParseUtils.xyy2yymm of
                            // the three-character month part, so "X.ES1" becomes "X.ES" followed
                            // by that conversion.
                            value = value.Substring(0, value.Length - 1) + ParseUtils.xyy2yymm(symbolName.Substring(symbolName.Length - 3));
                        }
                        else
                        {
                            // "X.ES.2403|4" becomes "X.ES." followed by that conversion.
                            string tmp = value.Split('|')[0];
                            value = tmp.Substring(0, tmp.Length - 4) + ParseUtils.xyy2yymm(symbolName.Substring(symbolName.Length - 3));
                        }
                        return value;                       
                    }
                }
                // Four-digit pattern, reached when the first test fails or its root key is
                // missing. The last four characters must parse to a positive number and the last
                // two to less than 13. "CL2403" passes with 2403 > 0 and 3 < 13, so "CL1" is
                // looked up.
                if (symbolName.Length > 4 && ParseUtils.Toint(symbolName.Substring(symbolName.Length - 4)) > 0 && ParseUtils.Toint(symbolName.Substring(symbolName.Length - 2)) < 13)
                {                    
                    if (cubesymbollist.TryGetValue(symbolName.Substring(0, symbolName.Length - 4) + "1", out value))
                    {                        
                        if (value.Split('|').Length == 1)
                        {
                            // One character is swapped for four digits: "X.CL1" becomes "X.CL" +
                            // "2403" = "X.CL2403".
                            value = value.Substring(0, value.Length - 1) + symbolName.Substring(symbolName.Length - 4);
                        }
                        else
                        {
                            // With a '|', the last four characters before it are replaced instead:
                            // "X.CL2401|100" becomes "X.CL2403|100", and only "X.CL2403" is
                            // returned.
                            string tmp = (value.Split('|')[0]);
                            string tmp2 = tmp.Substring(0, value.Split('|')[0].Length - 4);
                            value = tmp2 + symbolName.Substring(symbolName.Length - 4) + "|" + value.Split('|')[1];
                        }
						return value.Split('|')[0];
                    }                    
					else
						return symbolName;
				}
                return symbolName;
            }            
            // Exact hit: only the part before any '|' is the server name.
            return value.Split('|')[0];
        }
       
        /// <summary>
        /// Reads the second '|' field of the exact, suffix-stripped entry. "X.ES1|4" gives 1/4 =
        /// 0.25 with tpplength 1, and "...|100" gives 0.01 with 3. No entry or no '|' gives 1 with
        /// tpplength 1. A zero value also returns 1 but keeps tpplength at its character count.
        /// </summary>
        public static double GetCubeSymbolTpp(string symbolName, Dictionary<string, string> cubesymbollist, out int tpplength)
        {
            tpplength = 1;
            symbolName = ExtractSymbolName(0, symbolName);
            string value;
            if (cubesymbollist.TryGetValue(symbolName, out value))
            {                
                if (value.Split('|').Length > 1)
                {
                    value = value.Split('|')[1];
                    tpplength = value.Length;
                    // Double.Parse uses the current culture and throws FormatException when the
                    // text after '|' is not a number.
                    if (Double.Parse(value) == 0)
                        return 1;
                    return 1/Double.Parse(value);
                }
                return 1;
            }
			return 1;
		}
        /// <summary>
        /// Every request begins with the 901 letter and the 011 server name. A tab-separated list
        /// chosen by resolution, category and the dash suffix of symbolName follows. Unmapped
        /// combinations return the literal "Unsupported Symbol", so callers must test for that
        /// text. Example: connection 2, future "TXF-B1", tick gives "901=R\t011=" plus the name,
        /// then "\t905=B\t700\t701\t703\t713".
        /// </summary>
        public static string GetCubeHString(int connectionID,string symbolName, string cubeHsymbolname, IxteTo.DataFeeds.SymbolCategory category, IxteTo.DataFeeds.Resolution resolution, IxteTo.DataFeeds.Field field)
        {            
            // The suffix is taken from the input symbol, not from the server name, which never
            // carries one.
            string extname = ExtractSymbolName(1, symbolName);
            // The letter depends on the connection: futures give 'F' only on connection 1 and 'R'
            // otherwise.
            string tmp = string.Format("901={0}\t011={1}", GetCategoryAsChar(connectionID,(short)SymbolTypeStatusFromCategory(category)), cubeHsymbolname);
            switch (resolution)
            {
                case IxteTo.DataFeeds.Resolution.eR_TICK:
                    switch (category)
                    {
                        case IxteTo.DataFeeds.SymbolCategory.eSC_FUTURE:
                        case IxteTo.DataFeeds.SymbolCategory.eSC_FUTUREOPTION:
                        case IxteTo.DataFeeds.SymbolCategory.eSC_STOCKOPTION:
                        case IxteTo.DataFeeds.SymbolCategory.eSC_CURROPTION:
                        case IxteTo.DataFeeds.SymbolCategory.eSC_INDEXOPTION:
                            switch (extname)
                            {
                                case "BO"://BestBidOrder
                                    return tmp + "\t905=O\t800\t801\t803";
                                case "BV"://BestBidQty
                                    return tmp + "\t905=O\t800\t801\t804";
                                case "AO"://BestAskOrder
                                    return tmp + "\t905=O\t800\t801\t805";
                                case "AV"://BestAskQty
                                    return tmp + "\t905=O\t800\t801\t806";

                                case "TB"://Trade BuySell
                                    return tmp + "\t905=T\t400\t401\t411";
                                case "TA"://Trade AskBid
                                    return tmp + "\t905=T\t400\t401\t412";
                                case "UV"://Trade Volume Up (Uptick)
                                    return tmp + "\t905=T\t400\t401\t414";
                                case "DV"://Trade Volume Down (Downtick)
                                    return tmp + "\t905=T\t400\t401\t413";

                                case "B1"://bidprice level1
                                    return tmp + "\t905=B\t700\t701\t703\t713";
                                case "B2"://bidprice level2
                                    return tmp + "\t905=B\t700\t701\t704\t714";
                                case "B3"://bidprice level3
                                    return tmp + "\t905=B\t700\t701\t705\t715";
                                case "B4"://bidprice level4
                                    return tmp + "\t905=B\t700\t701\t706\t716";
                                case "B5"://bidprice level5
                                    return tmp + "\t905=B\t700\t701\t707\t717";

                                case "A1"://askprice level1
                                    return tmp + "\t905=B\t700\t701\t708\t718";
                                case "A2"://askprice level2
                                    return tmp + "\t905=B\t700\t701\t709\t719";
                                case "A3"://askprice level3
                                    return tmp + "\t905=B\t700\t701\t710\t720";
                                case "A4"://askprice level4
                                    return tmp + "\t905=B\t700\t701\t711\t721";
                                case "A5"://askprice level5
                                    return tmp + "\t905=B\t700\t701\t712\t722";

                                // Plain symbol: the field picks the first bid level, the first ask
                                // level or the trade list; other fields break out to "Unsupported
                                // Symbol".
                                case " "://Trade                                    
                                    switch (field)
                                    {
                                        case IxteTo.DataFeeds.Field.eF_BID:
                                            return tmp + "\t905=B\t700\t701\t703\t713";
                                        case IxteTo.DataFeeds.Field.eF_ASK:
                                            return tmp + "\t905=B\t700\t701\t708\t718";
                                        case IxteTo.DataFeeds.Field.eF_TRADE:
                                            return tmp +"\t905=T\t400\t401\t405\t409\t410\t407\t408";                                            
                                    }
                                    break;
                                default:
                                    return "Unsupported Symbol";
                            }
                            return "Unsupported Symbol";
                        // Every index tick request uses 905=T with 400 and 401, one
                        // suffix-specific entry, then 415 and 416.
                        case IxteTo.DataFeeds.SymbolCategory.eSC_INDEX:
                            switch (extname)
                            {                                
                                case "BO"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t419\t415\t416";
                                case "BV"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t421\t415\t416";
                                case "BR"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t425\t415\t416";
                                case "AO"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t420\t415\t416";
                                case "AV"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t422\t415\t416";
                                case "AR"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t426\t415\t416";
                                case "TO"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t423\t415\t416";
                                case "TV"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t410\t415\t416";
                                case "TR"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t424\t415\t416";
                                case "UL"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t431\t415\t416";
                                case "UP"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t430\t415\t416";
                                case "FT"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t429\t415\t416";
                                case "DN"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t428\t415\t416";
                                case "DL"://IndexOrder
                                    return tmp + "\t905=T\t400\t401\t427\t415\t416";
                                case "BOLU":
                                    return tmp + "\t905=T\t400\t401\t432\t415\t416";
                                case "AOLU":
                                    return tmp + "\t905=T\t400\t401\t433\t415\t416";
                                case "BVLU":
                                    return tmp + "\t905=T\t400\t401\t434\t415\t416";
                                case "AVLU":
                                    return tmp + "\t905=T\t400\t401\t435\t415\t416";
                                case "BOLD":
                                    return tmp + "\t905=T\t400\t401\t436\t415\t416";
                                case "AOLD":
                                    return tmp + "\t905=T\t400\t401\t437\t415\t416";
                                case "BVLD":
                                    return tmp + "\t905=T\t400\t401\t438\t415\t416";
                                case "AVLD":
                                    return tmp + "\t905=T\t400\t401\t439\t415\t416";
                                case "SBO":
                                    return tmp + "\t905=T\t400\t401\t440\t415\t416";
                                case "SAO":
                                    return tmp + "\t905=T\t400\t401\t441\t415\t416";
                                case "SBV":
                                    return tmp + "\t905=T\t400\t401\t442\t415\t416";
                                case "SAV":
                                    return tmp + "\t905=T\t400\t401\t443\t415\t416";
                                case "SBOLU":
                                    return tmp + "\t905=T\t400\t401\t444\t415\t416";
                                case "SAOLU":
                                    return tmp + "\t905=T\t400\t401\t445\t415\t416";
                                case "SBVLU":
                                    return tmp + "\t905=T\t400\t401\t446\t415\t416";
                                case "SAVLU":
                                    return tmp + "\t905=T\t400\t401\t447\t415\t416";
                                case "SBOLD":
                                    return tmp + "\t905=T\t400\t401\t448\t415\t416";
                                case "SAOLD":
                                    return tmp + "\t905=T\t400\t401\t449\t415\t416";
                                case "SBVLD":
                                    return tmp + "\t905=T\t400\t401\t450\t415\t416";
                                case "SAVLD":
                                    return tmp + "\t905=T\t400\t401\t451\t415\t416";
                                case "STA":
                                    return tmp + "\t905=T\t400\t401\t455\t415\t416";
                                case "STV":
                                    return tmp + "\t905=T\t400\t401\t456\t415\t416";
                                case "STO":
                                    return tmp + "\t905=T\t400\t401\t457\t415\t416";
                                case " "://Trade
                                    return tmp + "\t905=T\t400\t401\t405\t415\t416";
                                default:
                                    return "Unsupported Symbol";                                    
                            }                        
                        case IxteTo.DataFeeds.SymbolCategory.eSC_STOCK:
                            switch (extname)
                            {
                                case "B1"://bidprice level1
                                    return tmp + "\t905=B\t700\t701\t703\t713";
                                case "B2"://bidprice level2
                                    return tmp + "\t905=B\t700\t701\t704\t714";
                                case "B3"://bidprice level3
                                    return tmp + "\t905=B\t700\t701\t705\t715";
                                case "B4"://bidprice level4
                                    return tmp + "\t905=B\t700\t701\t706\t716";
                                case "B5"://bidprice level5
                                    return tmp + "\t905=B\t700\t701\t707\t717";
                                case "A1"://askprice level1
                                    return tmp + "\t905=B\t700\t701\t708\t718";
                                case "A2"://askprice level2
                                    return tmp + "\t905=B\t700\t701\t709\t719";
                                case "A3"://askprice level3
                                    return tmp + "\t905=B\t700\t701\t710\t720";
                                case "A4"://askprice level4
                                    return tmp + "\t905=B\t700\t701\t711\t721";
                                case "A5"://askprice level5
                                    return tmp + "\t905=B\t700\t701\t712\t722";
                                case " ":
                                    return tmp + "\t905=T\t400\t401\t405\t409\t410\t407\t408";//Trade
                                default:
                                    return "Unsupported Symbol";
                            }                            
                    }                   
                    // Reached for tick requests in categories not listed above.
                    return "Unsupported Symbol";
                // Minute requests exist only for the plain symbol; any dash suffix is unsupported.
                case IxteTo.DataFeeds.Resolution.eR_MINUTE:
                    switch (category)
                    {
                        case IxteTo.DataFeeds.SymbolCategory.eSC_FUTURE:
                        case IxteTo.DataFeeds.SymbolCategory.eSC_FUTUREOPTION:
                        case IxteTo.DataFeeds.SymbolCategory.eSC_STOCKOPTION:
                        case IxteTo.DataFeeds.SymbolCategory.eSC_CURROPTION:
                        case IxteTo.DataFeeds.SymbolCategory.eSC_INDEXOPTION:
                            switch (extname)
                            {
                                case " ":
                                    return tmp + "\t905=N\t500\t501\t502\t503\t504\t505\t506\t507\t508\t514\t510\t511\t512\t513\t509";
                                default:
                                    return "Unsupported Symbol";
                            }
                        case IxteTo.DataFeeds.SymbolCategory.eSC_INDEX:
                            switch (extname)
                            {
                                case " ":
                                    // The index list has 515 where the others have 514 and lacks
                                    // their final 509.
                                    return tmp +"\t905=N\t500\t501\t502\t503\t504\t505\t506\t507\t508\t515\t510\t511\t512\t513";
                                default:
                                    return "Unsupported Symbol";
                            }                                                   
                        case IxteTo.DataFeeds.SymbolCategory.eSC_STOCK:
                            switch (extname)
                            {
                                case " ":
                                    return tmp + "\t905=N\t500\t501\t502\t503\t504\t505\t506\t507\t508\t514\t510\t511\t512\t513";
                                default:
                                    return "Unsupported Symbol";
                            }
                    }
                    return "Unsupported Symbol";
                // Daily requests: futures and options also accept the four best-order suffixes,
                // indexes a set of order, volume and trade suffixes, and stocks only the plain
                // symbol.
                case IxteTo.DataFeeds.Resolution.eR_DAY:
                    switch (category)
                    {
                        case IxteTo.DataFeeds.SymbolCategory.eSC_FUTURE:
                        case IxteTo.DataFeeds.SymbolCategory.eSC_FUTUREOPTION:
                        case IxteTo.DataFeeds.SymbolCategory.eSC_STOCKOPTION:
                        case IxteTo.DataFeeds.SymbolCategory.eSC_CURROPTION:
                        case IxteTo.DataFeeds.SymbolCategory.eSC_INDEXOPTION:
                            switch (extname)
                            {
                                case "BO"://BestBidOrder
                                    return tmp + "\t905=D\t600\t615\t609";
                                case "BV"://BestBidQty
                                    return tmp + "\t905=D\t600\t617\t609";
                                case "AO"://BestAskOrder
                                    return tmp + "\t905=D\t600\t616\t609";
                                case "AV"://BestAskQty
                                    return tmp + "\t905=D\t600\t618\t609";
                                case " "://Daily
                                    return tmp + "\t905=D\t600\t601\t602\t603\t604\t606\t607\t608\t609\t610\t611\t612\t613\t605";                                    
                                default:
                                    return "Unsupported Symbol";
                            }                            
                        case IxteTo.DataFeeds.SymbolCategory.eSC_INDEX:
                            switch (extname)
                            {
                                case "BO"://IndexOrder
                                    return tmp +"\t905=D\t600\t615\t614";
                                case "BV"://IndexOrder
                                    return tmp + "\t905=D\t600\t617\t614";
                                case "BR"://IndexOrder
                                    return tmp + "\t905=D\t600\t617\t615\t614";
                                case "AO"://IndexOrder
                                    return tmp + "\t905=D\t600\t616\t614";
                                case "AV"://IndexOrder
                                    return tmp + "\t905=D\t600\t618\t614";
                                case "AR"://IndexOrder
                                    return tmp + "\t905=D\t600\t618\t616\t614";
                                case "TO"://IndexOrder
                                    return tmp + "\t905=D\t600\t619\t614";
                                case "TV"://IndexOrder
                                    return tmp + "\t905=D\t600\t609\t614";
                                case "TR"://IndexOrder
                                    return tmp + "\t905=D\t600\t609\t619\t614";
                                case " "://Daily
                                    return tmp + "\t905=D\t600\t601\t602\t603\t604\t606\t607\t608\t614\t610\t611\t612\t613";
                                default:
                                    return "Unsupported Symbol";
                            }                            
                        case IxteTo.DataFeeds.SymbolCategory.eSC_STOCK:
                            switch (extname)
                            {                                
                                case " "://Daily
                                    return tmp + "\t905=D\t600\t601\t602\t603\t604\t606\t607\t608\t609\t610\t611\t612\t613";
                                default:
                                    return "Unsupported Symbol";
                            }                            
                    }
                    return "Unsupported Symbol";
                // Any resolution other than tick, minute or day.
                default:
                    return "Unsupported Symbol";
            }
        }

        /// <summary>
        /// Connection-independent letters, used by CategoryAsChar and the public category overload.
        /// </summary>
        private static char GetCategoryAsChar(short status)
        {
            switch (status)
            {
                case (short)SymbolType.StockStatus:
                    return 'S';
                case (short)SymbolType.IndexStatus:
                    return 'I';
                case (short)SymbolType.FutureStatus:
                    return 'F';
                case (short)SymbolType.OptionStatus:
                    return 'O';
                default:
                    throw new ArgumentException("Unsupported status");
            }
        }

        /// <summary>
        /// Same letters except futures, which give 'R' on every connection but 1; only
        /// GetCubeHString uses it.
        /// </summary>
        private static char GetCategoryAsChar(int connectionID, short status)
        {
            switch (status)
            {
                case (short)SymbolType.StockStatus:
                    return 'S';
                case (short)SymbolType.IndexStatus:
                    return 'I';
                case (short)SymbolType.FutureStatus:
                    if (connectionID == 1)
                        return 'F';
                    return 'R';
                case (short)SymbolType.OptionStatus:
                    return 'O';
                default:
                    throw new ArgumentException("Unsupported status");
            }
        }

        /// <summary>
        /// Forwards every argument unchanged to the constructor.
        /// </summary>
        public static Instrument FromTSData(string symbolName, IxteTo.DataFeeds.SymbolCategory category, IxteTo.DataFeeds.Field field, Exchange exchange, Dictionary<string, string> cubesymbollist, bool isminfromtick,string vender)
        {
            return new Instrument(symbolName, category, field, exchange, cubesymbollist, isminfromtick,vender);           
        }
        
        /// <summary>
        /// Binds to Equals(Instrument), so == compares name, type, exchange sessions, subscription
        /// type, exchange name, category and original field.
        /// </summary>
        public static bool operator ==(Instrument left, Instrument right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Instrument left, Instrument right)
        {
            return !(left == right);
        }
        public string Name
        {
            get { return _symbolName; }
        }
        public Exchange Exchange
        {
            get { return _exchange; }
        }
        public string extName
        {
            get { return _extName; }
        }
        public int ConnectionID
        {
            get { return _connectionID; }
        }
        public bool IsContinueFutures
        {
            get { return _iscontinuefutures; }
        }        
        public bool IsMinFromTick
        {
            get { return _isMinFromTick; }
        }
        public double TPP
        {
            get { return _tpp; }
        }
        public int TPPLength
        {
            get { return _tpplength; }
        }
        /// <summary>
        /// True for futures and options only when there is no dash suffix, always true for stocks,
        /// and false for indexes and any other category.
        /// </summary>
        public bool haveBidAsk
        {
            get {
                switch (_category)
                {
                    case IxteTo.DataFeeds.SymbolCategory.eSC_FUTURE:
                    case IxteTo.DataFeeds.SymbolCategory.eSC_FUTUREOPTION:
                    case IxteTo.DataFeeds.SymbolCategory.eSC_STOCKOPTION:
                    case IxteTo.DataFeeds.SymbolCategory.eSC_CURROPTION:
                    case IxteTo.DataFeeds.SymbolCategory.eSC_INDEXOPTION:
                        if (_extName != " ")
                            return false;
						else
                            return true;
                    case IxteTo.DataFeeds.SymbolCategory.eSC_STOCK:
                        return true;
                    default:
                        return false;
                }                
            }
        }
        
        public string CubeSymbolName
        {
            get { return _CubeSymbolName; }
        }
        public string CubeHSymbolName
        {
            get { return _CubeHSymbolName; }
        }

        public string CubeHSymbolRoot
        {
            get { return _CubeHSymbolRoot; }
        }

        public string CubeHTString
        {
            get { return _CubeHTString; }
        }
        public string CubeHMString
        {
            get { return _CubeHMString; }
        }
        public string CubeHDString
        {
            get { return _CubeHDString; }
        }
              
        /// <summary>
        /// The real-time SymbolType from SymbolTypeForRT, not the status.
        /// </summary>
        public short Type
        {
            get { return _field; }
        }
        /// <summary>
        /// Uses the status letter, so futures give 'F' even on connections whose request strings
        /// carry 'R'.
        /// </summary>
        public char CategoryAsChar
        {
            get { return GetCategoryAsChar(_status); }
        }
        public IxteTo.DataFeeds.SymbolCategory Category
        {
            get { return _category; }
        }
        public IxteTo.DataFeeds.Field FieldOrign
        {
            get { return _originalField; }
        }

        /// <summary>
        /// Matches incoming data by second-pass server name and real-time type. This two-argument
        /// Equals binds to static object.Equals, which compares strings by value and accepts null.
        /// </summary>
        public bool IsMyData(string cubesymbolname, short stype)
        {
            return Equals(cubesymbolname, CubeSymbolName) && stype == Type;
        }
        /// <summary>
        /// The unsigned type is cast to short first, so values above 32767 compare as their
        /// negative short equivalents.
        /// </summary>
        public bool IsMyData(string cubesymbolname, UInt16 stype)
        {
            return Equals(cubesymbolname, CubeSymbolName) && (short)stype == Type;
        }
        /// <summary>
        /// Compares the exchange name only, by value, through static object.Equals.
        /// </summary>
        public bool Equals(string exchangename)
        {
            return Equals(exchangename, Exchange.ExchangeName);
        } 

        /// <summary>
        /// Sessions._originsessions and subscribetype_ are compared with ==, using whatever
        /// equality their own types define.
        /// </summary>
        public bool Equals(string name, short stype, Exchange exchange)
        {
            return Equals(name, Name) && stype == Type && exchange.Sessions._originsessions == Exchange.Sessions._originsessions && exchange.subscribetype_ == Exchange.subscribetype_;
        }
        /// <summary>
        /// Checks name, type, exchange details, category and original field first (the hash covers
        /// the last two too), then the exchange name.
        /// </summary>
        public bool Equals(Instrument obj)
        {
            if (!Equals(obj.Name, obj.Type, obj.Exchange) || obj.Category != Category || obj.FieldOrign != FieldOrign)
                return false;
            return Equals(obj.Exchange.ExchangeName);            
        }
        public override bool Equals(object obj)
        {
            // Exact type test, so only a boxed Instrument can match; the cast then unboxes a copy.
            if (obj == null || obj.GetType() != typeof(Instrument)) return false;
            return Equals((Instrument)obj);
        }
        /// <summary>
        /// Returns the value fixed at construction, without recomputing it.
        /// </summary>
        public override int GetHashCode()
        {
            return _HashCode;
        }
    }
}
