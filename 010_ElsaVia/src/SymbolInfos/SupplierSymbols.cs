/*
 * Builds and serves an in-memory catalogue of tradable symbols from text files on disk, and
 * answers lookups by name, category, exchange or name prefix. A constructor first loads a
 * vendor-filtered dictionary of futures lines, then fills one of six per-category Hashtables (or a
 * catch-all table) plus a single SymbolTradeInfo table keyed by symbol name. The loaders parse
 * each file format, ask GetContractDetail and GetOptionDetail for contract attributes, and
 * register every contract through AddSymbolInfo. Helpers add derived quote names such as -B1/-A1,
 * order-statistic suffixes and continuous or monthly contract codes. GetInfo, GetTradeInfo,
 * Contains and Find then read the filled tables.
 */
namespace ElsaVia.SymbolInfos
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using ElsaVia;
    using ElsaVia.fenviviaBase;
	using IxteTo.DataFeeds;

	//================================================================= SupplierSymbols
	/// <summary>
	/// Provider Smbole List.
	/// </summary>
	public class SupplierSymbols
	{
		#region CONSTANT
		
		/// <summary>
		/// Wildcard for a symbol name: Find and IsEqName treat it as matching every name.
		/// </summary>
		private const string SL_ALLSYMBOLS = "*";
		/// <summary>
		/// Wildcard for an exchange: IsEqExchange treats it as matching every exchange, and Find
		/// returns the whole table when it is paired with the name wildcard.
		/// </summary>
		private const string SL_EMPTYVALUE = "EMPTY_VALUE";

		#endregion
	
		#region PRIVATE MEMBER VARIABLE

		/// <summary>
		/// Catch-all table for SymbolInfo objects whose category is none of the six handled by the
		/// per-category tables.
		/// </summary>
		private Hashtable m_Symbols;
        /// <summary>
        /// Each per-category table maps a symbol name to the SymbolInfo built by SymbolInfoPack,
        /// and AddSymbolInfo fills it according to the contract's category.
        /// </summary>
        private Hashtable m_IndexSymbols;
        private Hashtable m_StockSymbols;
        private Hashtable m_FutureSymbols;
        private Hashtable m_StockOptionSymbols;
        private Hashtable m_FutureOptionSymbols;
        private Hashtable m_IndexOptionSymbols;        
        /// <summary>
        /// One table shared by all categories that maps a symbol name to its SymbolTradeInfo. If
        /// two categories register the same name, the later call overwrites the earlier trade info.
        /// </summary>
        private Hashtable m_SymbolTradeInfos;
		/// <summary>
		/// Maps the first ';'-separated field of a futures-list line to the whole raw line.
		/// LoadDictionary fills it and FillListFromDictionary and the 'R' branch of FillList read
		/// it.
		/// </summary>
		private Dictionary<string, string> m_dictionary = new Dictionary<string,string>();

		#endregion

		#region CONSTRUCTION

		//----------------------------------------------------------------- SupplierSymbols
		public SupplierSymbols(string _vendor)
		{
			// The dictionary must be loaded before FillList runs, because the
			// futures-from-dictionary step reads m_dictionary.
			LoadDictionary(_vendor);
			FillList( );
		}
		public SupplierSymbols(string _vendor,SymbolCategory _cat)
		{
			// Same order as the other constructor. Here only the files for the requested category
			// are loaded.
			LoadDictionary(_vendor);
			FillList(_cat);
		}

		#endregion

		#region PUBLIC METHODS

		//-------------------------------------------------------------------- GetInfo
		public SymbolInfo GetInfo(string Symbol,SymbolCategory Category)
		{
            Hashtable symbols = new Hashtable();
			// Picks the table that matches the category. Any other category value falls back to
			// the catch-all table.
			switch(Category)
			{
                case SymbolCategory.eSC_STOCK:
                    symbols = m_StockSymbols;
					break;
                case SymbolCategory.eSC_INDEX:
                    symbols = m_IndexSymbols;
                    break;
                case SymbolCategory.eSC_FUTURE:
                    symbols = m_FutureSymbols;
                    break;
                case SymbolCategory.eSC_STOCKOPTION:
                    symbols = m_StockOptionSymbols;
                    break;
                case SymbolCategory.eSC_FUTUREOPTION:
                    symbols = m_FutureOptionSymbols;
                    break;
                case SymbolCategory.eSC_INDEXOPTION:
                    symbols = m_IndexOptionSymbols;
                    break;
                default:
                    symbols = m_Symbols;
					break;
			}
			// The Hashtable indexer yields null for a missing key, so an unknown name or a name
			// stored under another category is not found.
			return (SymbolInfo)symbols[Symbol];
		}
	
		//---------------------------------------------------------------- GetTradeInfo
		public SymbolTradeInfo GetTradeInfo(string Symbol)
		{
			// SymbolTradeInfo is a value type, so unboxing the entry for a name that was never
			// added throws NullReferenceException. Call Contains first when the name is not known
			// to exist.
			return (SymbolTradeInfo)m_SymbolTradeInfos[Symbol];
		}

		//------------------------------------------------------------------ Contains
		public bool Contains(string Symbol)
		{
			// Checks the shared trade-info table, so the result is true for a name registered
			// under any category.
			return m_SymbolTradeInfos.Contains(Symbol);
		}

		//-------------------------------------------------------------------- Find
		public SymbolInfo[] Find(string Symbol,string Exchange,SymbolCategory Category)
		{
            Hashtable s = new Hashtable();
            Hashtable symbols = new Hashtable();
			// Same category-to-table mapping as GetInfo.
			switch(Category)
			{
                case SymbolCategory.eSC_STOCK:
                    symbols = m_StockSymbols;
					break;
                case SymbolCategory.eSC_INDEX:
                    symbols = m_IndexSymbols;
                    break;
                case SymbolCategory.eSC_FUTURE:
                    symbols = m_FutureSymbols;
                    break;
                case SymbolCategory.eSC_STOCKOPTION:
                    symbols = m_StockOptionSymbols;
                    break;
                case SymbolCategory.eSC_FUTUREOPTION:
                    symbols = m_FutureOptionSymbols;
                    break;
                case SymbolCategory.eSC_INDEXOPTION:
                    symbols = m_IndexOptionSymbols;
                    break;
                default:
                    symbols = m_Symbols;
					break;
			}
			// The name wildcard together with the exchange wildcard returns every value of the
			// chosen table without filtering.
			if( Symbol == SL_ALLSYMBOLS && Exchange == SL_EMPTYVALUE )
			{
				SymbolInfo[] infos = new SymbolInfo[symbols.Count];
				symbols.Values.CopyTo(infos,0);
				return infos;
			}
			// Each key in a category table also has a trade-info entry, because AddSymbolInfo
			// writes both, so GetTradeInfo does not throw here unless another category has since
			// reused the name.
			foreach( string key in symbols.Keys )
			{
				SymbolInfo info = (SymbolInfo)symbols[key];
				// The trade info comes from the shared table. If another category later registered
				// the same name, its category fails the check below and the entry is skipped.
				SymbolTradeInfo ti = GetTradeInfo(key);
				// 判斷條件是否符合
				if( IsEqExchange(Exchange,ti.m_Exchange) && Category == ti.m_Category )
				{
					// Matches on the symbol code first and falls back to the description. Either
					// way the entry is stored once under its key, so it is never duplicated in the
					// result.
					if( IsEqName(Symbol,ti.m_Symbol) )
					{
						s[key] = info;
					}
					else if( IsEqName(Symbol,ti.m_Description) )
					{
						s[key] = info; 
					}
				}
			}
			// Results follow Hashtable enumeration order, which is unspecified. No match gives an
			// empty array, not null.
			SymbolInfo[] ls = new SymbolInfo[s.Count];
			s.Values.CopyTo(ls,0);
			return ls;
		}

		#endregion

		#region PRIVATE METHODS

		//------------------------------------------------------------------- IsEqName
		private static bool IsEqName(string s,string symbol)
		{
			// Case-insensitive prefix match. The query is compared with the first min(query
			// length, name length) characters of the name, so "tx" matches "TXF", but "TXFA" does
			// not match "TXF" because it is longer. A null query throws on ToUpper unless it is
			// the wildcard.
			return ( SL_ALLSYMBOLS == s || s.ToUpper()==symbol.Substring(0,Math.Min(s.Length,symbol.Length)).ToUpper());
		}
		private static bool IsEqExchange(string s,string exchange)
		{
			// Exact, case-insensitive exchange comparison unless the wildcard is given. A null
			// exchange on either side throws on ToUpper.
			return ( SL_EMPTYVALUE == s || s.ToUpper()==exchange.ToUpper() );
		}

		# region AddSymbol

		//---------------------------------------------- AddSymbolInfo
		private void AddSymbolInfo(
			string _name,
			SymbolCategory _cat, //SC_STOCK、DC_FUTURE
			string _root, //Symbol Root
			string _description,
			string _exchange, //(TAISE,TAIFEX)
			DateTime _exp_date,
			string _currency,
			PriceScaleCodes _priceScale,
			double _pointValue,
			double _minMovement,
			double _minTick,
			double _base_price
			)
		{
            // Routes the new SymbolInfo into the table for its category. The minimum tick and base
            // price are not passed to CreateSymbolInfo and are kept only in the trade-info record
            // built below.
            switch (_cat)
            {
                case SymbolCategory.eSC_STOCK:
                    m_StockSymbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name, _cat, _root, _description, _exchange, _exp_date, _currency, _priceScale, _pointValue, _minMovement);
                    break;
                case SymbolCategory.eSC_INDEX:
                    m_IndexSymbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name, _cat, _root, _description, _exchange, _exp_date, _currency, _priceScale, _pointValue, _minMovement);
                    break;
                case SymbolCategory.eSC_FUTURE:
                    m_FutureSymbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name, _cat, _root, _description, _exchange, _exp_date, _currency, _priceScale, _pointValue, _minMovement);
                    break;
                case SymbolCategory.eSC_STOCKOPTION:
                    m_StockOptionSymbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name, _cat, _root, _description, _exchange, _exp_date, _currency, _priceScale, _pointValue, _minMovement);
                    break;
                case SymbolCategory.eSC_FUTUREOPTION:
                    m_FutureOptionSymbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name, _cat, _root, _description, _exchange, _exp_date, _currency, _priceScale, _pointValue, _minMovement);
                    break;
                case SymbolCategory.eSC_INDEXOPTION:
                    m_IndexOptionSymbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name, _cat, _root, _description, _exchange, _exp_date, _currency, _priceScale, _pointValue, _minMovement);
                    break;
                default:
                    m_Symbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name, _cat, _root, _description, _exchange, _exp_date, _currency, _priceScale, _pointValue, _minMovement);
					break;
            }
			// The struct is filled field by field, and every field must be assigned before it is
			// stored, or the compiler rejects the use of an unassigned local.
			SymbolTradeInfo ti;
			ti.m_Symbol = _name;
			ti.m_Description = _description;
			ti.m_Exchange = _exchange;
			ti.m_Category = _cat;
			ti.m_MinTick = _minTick;
			ti.m_BasePrice = _base_price;
			// Re-adding a name overwrites the earlier trade info and the earlier table entry. No
			// duplicate check or exception occurs.
			m_SymbolTradeInfos[_name] = ti;
		}

		//---------------------------------------------- AddSymbolInfo
		private void AddSymbolInfo(
			string _name,
			SymbolCategory _cat,
			string _root,
			string _description,
			string _exchange,
			String _interval,
			double _strike,
			string _opt_type,
			string _currency,
			PriceScaleCodes _priceScale,
			double _pointValue,
			double _minMovement,
			double _minTick,
			double _base_price
			)
		{
            // Option-aware overload with the same routing. The expiry interval, strike and
            // call/put type go to SymbolInfoPack, and no expiry date is used.
            switch (_cat)
            {
                case SymbolCategory.eSC_STOCK:
					m_StockSymbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name,_cat,_root, _description, _exchange, _interval, _strike, _opt_type, _currency, _priceScale, _pointValue, _minMovement);
					break;

                case SymbolCategory.eSC_INDEX:
					m_IndexSymbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name,_cat,_root, _description, _exchange, _interval, _strike, _opt_type,_currency, _priceScale, _pointValue, _minMovement);
					break;

                case SymbolCategory.eSC_FUTURE:
					m_FutureSymbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name,_cat,_root, _description, _exchange, _interval, _strike, _opt_type, _currency, _priceScale, _pointValue, _minMovement);
					break;

                case SymbolCategory.eSC_STOCKOPTION:
					m_StockOptionSymbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name,_cat,_root, _description, _exchange, _interval, _strike, _opt_type,_currency, _priceScale, _pointValue, _minMovement);
					break;

                case SymbolCategory.eSC_FUTUREOPTION:
					m_FutureOptionSymbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name,_cat,_root, _description, _exchange, _interval, _strike, _opt_type, _currency, _priceScale, _pointValue, _minMovement);
					break;

                case SymbolCategory.eSC_INDEXOPTION:
					m_IndexOptionSymbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name, _cat, _root, _description, _exchange, _interval, _strike, _opt_type, _currency, _priceScale, _pointValue, _minMovement);
					break;

                default:
                    m_Symbols[_name] = SymbolInfoPack.CreateSymbolInfo(_name, _cat, _root, _description, _exchange, _interval, _strike, _opt_type, _currency, _priceScale, _pointValue, _minMovement);
					break;
			}
            // Trade info is built the same way as in the date-based overload, so Find and
            // GetTradeInfo treat both kinds alike.
            SymbolTradeInfo ti;
            ti.m_Symbol = _name;
            ti.m_Description = _description;
            ti.m_Exchange = _exchange;
            ti.m_Category = _cat;
            ti.m_MinTick = _minTick;
            ti.m_BasePrice = _base_price;
            m_SymbolTradeInfos[_name] = ti;
		}

		//---------------------------------------------- AddSymbolInfoDOM
		private void AddSymbolInfoDOM(
			string _name,
			SymbolCategory _cat,
			string _root,
			string _description,
			string _exchange,
			DateTime _exp_date,
			string _currency,
			PriceScaleCodes _priceScale,
			double _pointValue,
			double _minMovement,
			double _minTick,
			double _base_price
			)
		{
			// Registers two extra quote names derived from the contract, such as TXF-B1 and
			// TXF-A1, with the same contract attributes and a suffixed description.
			this.AddSymbolInfo(_name+"-B1",_cat,_root,_description+"買1價",_exchange,_exp_date,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-A1",_cat,_root,_description+"賣1價",_exchange,_exp_date,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
		}

		//---------------------------------------------- AddSymbolInfoOrder
		private void AddSymbolInfoOrder(
			string _name,
			SymbolCategory _cat,
			string _root,
			string _description,
			string _exchange,
			DateTime _exp_date,
			string _currency,
			PriceScaleCodes _priceScale,
			double _pointValue,
			double _minMovement,
			double _minTick,
			double _base_price
			)
		{
			// Registers eight derived order-statistic names (BO, BV, TB, AO, AV, TA, UV, DV), all
			// sharing the contract's attributes.
			this.AddSymbolInfo(_name+"-BO",_cat,_root,_description+"委買筆",_exchange,_exp_date,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-BV",_cat,_root,_description+"買委量",_exchange,_exp_date,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-TB",_cat,_root,_description+"累計買成筆",_exchange,_exp_date,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-AO",_cat,_root,_description+"委賣筆",_exchange,_exp_date,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-AV",_cat,_root,_description+"委賣量",_exchange,_exp_date,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-TA",_cat,_root,_description+"累計賣成筆",_exchange,_exp_date,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-UV",_cat,_root,_description+"外盤量",_exchange,_exp_date,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-DV",_cat,_root,_description+"內盤量",_exchange,_exp_date,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
		}

		//---------------------------------------------- AddSymbolInfoDOM
		private void AddSymbolInfoDOM(
			string _name,
			SymbolCategory _cat,
			string _root,
			string _description,
			string _exchange,
			string _interval_date,
			double _strike_price,
			string _opt_type,
			string _currency,
			PriceScaleCodes _priceScale,
			double _pointValue,
			double _minMovement,
			double _minTick,
			double _base_price
			)
		{
			// Option version of the two-name quote registration. It passes the expiry string,
			// strike and type through unchanged.
			this.AddSymbolInfo(_name+"-B1",_cat,_root,_description+"買1價",_exchange,_interval_date,_strike_price,_opt_type,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-A1",_cat,_root,_description+"賣1價",_exchange,_interval_date,_strike_price,_opt_type,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
		}

		//---------------------------------------------- AddSymbolInfoOrder
		private void AddSymbolInfoOrder(
			string _name,
			SymbolCategory _cat,
			string _root,
			string _description,
			string _exchange,
			string _interval_date,
			double _strike_price,
			string _opt_type,
			string _currency,
			PriceScaleCodes _priceScale,
			double _pointValue,
			double _minMovement,
			double _minTick,
			double _base_price)
		{
			// Option version of the eight order-statistic names, with the same suffixes as the
			// date-based variant.
			this.AddSymbolInfo(_name+"-BO",_cat,_root,_description+"委買筆",_exchange,_interval_date,_strike_price,_opt_type,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-BV",_cat,_root,_description+"委買量",_exchange,_interval_date,_strike_price,_opt_type,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-TB",_cat,_root,_description+"累計買成筆",_exchange,_interval_date,_strike_price,_opt_type,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-AO",_cat,_root,_description+"委賣筆",_exchange,_interval_date,_strike_price,_opt_type,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-AV",_cat,_root,_description+"委賣量",_exchange,_interval_date,_strike_price,_opt_type,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-TA",_cat,_root,_description+"累計賣成筆",_exchange,_interval_date,_strike_price,_opt_type,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-UV",_cat,_root,_description+"外盤量",_exchange,_interval_date,_strike_price,_opt_type,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
			this.AddSymbolInfo(_name+"-DV",_cat,_root,_description+"內盤量",_exchange,_interval_date,_strike_price,_opt_type,_currency,_priceScale,_pointValue,_minMovement,_minTick,_base_price);
		}

		//---------------------------------------------- AddSymbolInfoConFutures
		private void AddSymbolInfoConFutures(
			string _name,
			SymbolCategory _cat,
			string _root,
			string _description,
			string _exchange,
			DateTime _exp_date,
			string _currency,
			PriceScaleCodes _priceScale,
			double _pointValue,
			double _minMovement,
			double _minTick,
			double _base_price
			)
		{
			// Runs for x = 1 and 2 only. For root TXF it registers TXF1 and TXF2, each with its
			// base entry, two quote names and eight order-statistic names, which is 11 names per
			// month.
			for(int x = 1 ; x < 3 ; x ++)
			{
				// The month number is appended directly, so a root already ending in a digit would
				// produce names like MX11. The caller skips roots ending in "1".
				string _n = String.Format("{0}{1}",_name,x);
				string _desp = String.Format("{0}{1}{2}",_description,"連續月",x);
				AddSymbolInfo(_n,_cat ,_root ,_desp ,_exchange ,_exp_date ,_currency ,_priceScale,_pointValue ,_minMovement ,_minTick  ,_base_price );
				AddSymbolInfoDOM(_n,_cat ,_root ,_desp ,_exchange ,_exp_date ,_currency ,_priceScale,_pointValue ,_minMovement ,_minTick  ,_base_price );
				AddSymbolInfoOrder(_n,_cat ,_root ,_desp ,_exchange ,_exp_date ,_currency ,_priceScale,_pointValue ,_minMovement ,_minTick  ,_base_price );
			}

		}

		//---------------------------------------------- LoadDictionary
		private void LoadDictionary(string _vendor)
		{
			string vendor = _vendor;
			// If the file is missing, m_dictionary keeps its current contents, which is the empty
			// dictionary from the field initializer when called from a constructor.
			if(File.Exists(ConnectionParams.FutureListFileName))
			{
				m_dictionary = new Dictionary<string,string>();
				// The file is read with BIG5 encoding, one entry per line.
				string[] lines = File.ReadAllLines(ConnectionParams.FutureListFileName,Encoding.GetEncoding("BIG5"));
				if( null != lines)
				{
					string outvalue;
					foreach( string line in lines )
					{
						// Each line needs at least three ';' fields, because the vendor test
						// indexes the third field from the end. A shorter line, including an empty
						// one, gives a negative index and throws.
						string[] items = line.Split(new char[]{';'});
						//未買斷是為存在"期交所"行情商
						if(!m_dictionary.TryGetValue(items[0],out outvalue) && items[items.Length - 3].StartsWith(vendor))
						{
							// Only the first line for a given key is kept, and only when its
							// third-from-last field starts with the vendor string passed to the
							// constructor.
							m_dictionary.Add(items[0],line);
						}
					}
				}
			}
		}
		# endregion

		#region Application
		/// <summary>
		/// other name include in Fenvivia infoname
		/// </summary>
		private void FillList()
		{
			// Every table is recreated, so any earlier contents are discarded before loading.
			m_Symbols = new Hashtable();
			m_SymbolTradeInfos = new Hashtable();
            m_IndexSymbols = new Hashtable();
            m_StockSymbols = new Hashtable();
            m_FutureSymbols = new Hashtable();
            m_StockOptionSymbols = new Hashtable();
            m_FutureOptionSymbols = new Hashtable();
            m_IndexOptionSymbols = new Hashtable();

			// Order matters for overlapping names. A later load overwrites the table entry and
			// trade info of an earlier one with the same symbol name.
			FillList('S');//股票
			FillList('F');//期貨
			FillListFromDictionary('R');//國際期貨

			LoadFutureDefaultList();
			// The option file can produce stock, index and futures options, because
			// GetContractDetail assigns the category per root.
			FillList('I');//指數
			FillList('O');//選擇權
		}

		/// <summary>
		/// Loads only the files needed for one category. Like the parameterless FillList, it first
		/// recreates all tables.
		/// </summary>
		private void FillList(SymbolCategory _cat)
		{
			m_Symbols = new Hashtable();
			m_SymbolTradeInfos = new Hashtable();
            m_IndexSymbols = new Hashtable();
            m_StockSymbols = new Hashtable();
            m_FutureSymbols = new Hashtable();
            m_StockOptionSymbols = new Hashtable();
            m_FutureOptionSymbols = new Hashtable();
            m_IndexOptionSymbols = new Hashtable();
			// Categories not listed here leave every table empty.
			switch(_cat)
			{
                case SymbolCategory.eSC_STOCK:
					FillList('S');
					break;

                case SymbolCategory.eSC_FUTURE:
					FillList('F');
					FillListFromDictionary('R');
					LoadFutureDefaultList();
					break;

                case SymbolCategory.eSC_INDEX:
					FillList('I');
					break;

                // All three option categories read the same 'O' file, so each one loads options of
                // every root type, not only the requested one.
                case SymbolCategory.eSC_FUTUREOPTION:
                case SymbolCategory.eSC_STOCKOPTION:
                case SymbolCategory.eSC_INDEXOPTION:
					FillList('O');
					break;
			}
		}

		private void FillList(char _cat)
		{
			// For code 'F' the path is the directory from ConnectionParams followed by
			// \SymbolF.txt.
			String path = String.Format("{0}{1}{2}{3}",ConnectionParams._get_dir_name(),"\\Symbol" ,_cat,".txt");
            string data;
            // A missing file is not an error. The method returns and adds nothing.
            if (File.Exists(path))
            {
                data = File.ReadAllText(path);
            }
            else
            {
                return;
            }			
            // Lines are split on '\n' with empty entries dropped, and the trailing '\r' of CRLF
            // files is trimmed per line below.
            string[] contracts = data.Split(new char[]{'\n'},StringSplitOptions.RemoveEmptyEntries);
			string _name;
			SymbolCategory _cat2;
			string _root;
			string _description;
			string _exchange;
			DateTime _exp_date;
			string _currency;
			PriceScaleCodes _priceScale;
			double _minMovement;
			double _minTick;
			double _pointValue;
			double _base_price;
			// Serialises loading on this instance, so two loaders cannot interleave writes to the
			// tables.
			lock(this)
			{
				foreach(string _s in contracts)
				{
					string _line = _s.Trim(new char[]{'\r'});
					// Field 0 is a header for the line. The remaining tab-separated fields each
					// describe one contract.
					string[] item1 = _line.Split(new char[]{'\t'});
					// The header is split on both '|' and '.'. It needs at least two pieces, or
					// the index below is negative.
					string[] item2 = item1[0].Split(new char[]{'|','.'});
					// The second-to-last header piece is the group code. For a header a|b|c it is
					// b, and it serves as the root for options and futures and as the dictionary
					// key for 'R'.
					string __cat2 = item2[item2.Length -2];
					// Starts at 1 because field 0 is the header. Blank fields are skipped.
					for(int x = 1 ; x < item1.Length ;x++)
					{
						string _post = item1[x].Trim();
						if(0 < _post.Length)
						{
							if(_cat == 'O')
							{
								// The contract field is split on '|' and '.'. Piece 0 is the
								// symbol code and piece 1 the description, and at least two pieces
								// are required. Because '|' is already a separator here, the
								// second split leaves piece 1 unchanged.
								string[] item3 = item1[x].Split(new char[]{'|','.'});
								string[] item4 = item3[1].Split( new char[] { '|' } );
								_name = item3[0];
								_root = __cat2;
								_description = item4[0];
								_exchange = "TAIFEX";//期交所
								_exp_date = DateTime.Now;
								string _opt_type;
								string _interval_date;
								double _strike_price;
								// The out arguments bind by position, so the contract's point
								// value lands in the local _minMovement and its minimum movement
								// in _minTick.
								GetContractDetail(_root,out _cat2,out _currency,out _priceScale,out _minMovement,out _minTick);
								// Derives call/put, strike and an expiry string from the option
								// code itself.
								GetOptionDetail(_name,out _opt_type,out _strike_price,out _interval_date);
								// Tick value is the price-scale factor times the minimum movement,
								// which is held in _minTick at this point.
								_base_price = ParseUtils.PriceScaleCodes2Double(_priceScale) * _minTick;

								double _mst;//期交所提供的是大台乘數,須調整至小台
								// The multiplier is 1000 on every path, including the GTO
								// index-option test below.
								_mst = 1000;
								if(_root == "GTO" && _cat2 == SymbolCategory.eSC_INDEXOPTION)
								{
									_mst = 1000;
								}
				
								//期交所才需要進一步處理
								AddSymbolInfo(_name,_cat2,_root,_description,_exchange,	
									_interval_date,_strike_price,_opt_type ,
									_currency,_priceScale,
									_minMovement,_minTick,
									_base_price,//tick 點值
									_mst//調整乘數
									);
							}
							else if(_cat == 'I')
							{
								string[] item3 = item1[x].Split(new char[]{'|','.'});
								string[] item4 = item3[1].Split( new char[] { '|' } );
								// Index names come from Utils.RevertCube2IndexName, which takes
								// the group code and the raw code. The root is the resulting name.
								_name = Utils.RevertCube2IndexName(__cat2,item3[0]);
								_root = _name;
								_description = item4[0];
								_exchange = "TAISE";//証交所
								_exp_date = DateTime.Now;				
								GetContractDetail(_root,out _cat2,out _currency,out _priceScale,out _minMovement,out _minTick);
								_base_price = ParseUtils.PriceScaleCodes2Double(_priceScale) * _minTick;
								double _mst;//期交所提供的是大台乘數,須調整至小台
								_mst = 1000;

								// The category is forced to index regardless of what
								// GetContractDetail returned for the root.
								_cat2 = SymbolCategory.eSC_INDEX;
				
								// Same positional shift as elsewhere: point value, minimum
								// movement, tick value (_base_price) and 1000 (_mst) fill the
								// pointValue, minMovement, minTick and base-price parameters.
								AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
									_currency,_priceScale,
									_minMovement,_minTick,
									_base_price,//tick 點值
									_mst//調整乘數
									);
								// Case-sensitive check. Only a name exactly equal to TWSE gets the
								// 37 market-statistic names below. They share its root and
								// attributes, which GetContractDetail takes from its default
								// branch.
								if( "TWSE" == _name )
								{
									_name = "TWSE-BV";
									_description = "委買張數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-BO";
									_description = "委買筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-BR";
									_description = "委買比";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-AV";
									_description = "委賣張數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-AO";
									_description = "委賣筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-AR";
									_description = "委賣比";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-TV";
									_description = "成交張數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-TO";
									_description = "成交筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-TR";
									_description = "成交比";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-UL";
									_description = "漲停家數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-UP";
									_description = "上漲家數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-FT";
									_description = "平盤家數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-DN";
									_description = "下跌家數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-DL";
									_description = "跌停家數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-BOLU";
									_description = "大盤漲停委買筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-AOLU";
									_description = "大盤漲停委賣筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-BVLU";
									_description = "大盤漲停委買數量";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-AVLU";
									_description = "大盤漲停委賣數量";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-BOLD";
									_description = "大盤跌停委買筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-AOLD";
									_description = "大盤跌停委賣筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-BVLD";
									_description = "大盤跌停委買數量";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-AVLD";
									_description = "大盤跌停委賣數量";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-SBO";
									_description = "股票委買筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-SAO";
									_description = "股票委賣筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-SBV";
									_description = "股票委買數量";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-SAV";
									_description = "股票委賣數量";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-SBOLU";
									_description = "股票漲停委買筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-SAOLU";
									_description = "股票漲停委賣筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-SBVLU";
									_description = "股票漲停委買數量";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-SAVLU";
									_description = "股票漲停委賣數量";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-SBOLD";
									_description = "股票跌停委買筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-SAOLD";
									_description = "股票跌停委賣筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-SBVLD";
									_description = "股票跌停委買數量";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-SAVLD";
									_description = "股票跌停委賣數量";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-STV";
									_description = "股票成交張數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-STO";
									_description = "股票成交筆數";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
									_name = "TWSE-STA";
									_description = "股票成交金額";
									AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
								}
							}
							else if(_cat == 'S')
							{
								string[] item3 = item1[x].Split(new char[]{'|','.'});
								string[] item4 = item3[1].Split( new char[] { '|' } );
								// Stock code and root are the same string.
								_name = item3[0];
								_root = _name;
								_description = item4[0];
								_exchange = "TAISE";//証交所
								_exp_date = DateTime.Now;				
								GetContractDetail(_root,out _cat2,out _currency,out _priceScale,out _minMovement,out _minTick);
								_base_price = ParseUtils.PriceScaleCodes2Double(_priceScale) * _minTick;
								double _mst;//期交所提供的是大台乘數,須調整至小台
								_mst = 1000;
								// Forced to stock. GetContractDetail would have returned a futures
								// category for an unknown stock root.
								_cat2 = SymbolCategory.eSC_STOCK;
								AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
									_currency,_priceScale,
									_minMovement,_minTick,
									_base_price,//tick 點值
									_mst//調整乘數
									);
								//證交所才需要進一步處理
								AddSymbolInfoDOM(_name,_cat2,_root,_description,_exchange,_exp_date,
									_currency,_priceScale,
									_minMovement,_minTick,
									_base_price,//tick 點值
									_mst//調整乘數
									);
							}
							else if(_cat == 'R')
							{
								string _keyName;
								// Only runs for a header group code present in the vendor-filtered
								// dictionary. Otherwise the field is silently skipped.
								if(m_dictionary.TryGetValue(__cat2,out _keyName))
								{
									string[] item4= _keyName.Split(new char[]{';'});
									string[] item5 = item4[1].Split( new char[] { '|' } );
									// Continuous-month names are the dictionary root followed by 1
									// and 2.
									_name = item4[0]+"1";
									_cat2 = SymbolCategory.eSC_FUTURE;
									_root = item4[0];
									_description = item5[item5.Length -1];
									_exchange = item4[2];
									_exp_date = DateTime.Now;				
									_currency = "USD";
									// Field 9 is used both as the price-scale code and as the
									// point value. The description is the last '|' piece of field
									// 1, and the exchange is field 2.
									_priceScale = (PriceScaleCodes)ParseUtils.Toint(item4[9]);
									double.TryParse(item4[9],out _pointValue);
									double.TryParse(item4[10],out _minMovement);
									// Unlike the TAIFEX branches, the 12-parameter overload is
									// called with matching meanings: point value, minimum
									// movement, tick = scale factor times minimum movement, and
									// base price from field 12.
									_minTick = ParseUtils.PriceScaleCodes2Double(_priceScale) *  _minMovement;
									double.TryParse(item4[12],out _base_price);
									AddSymbolInfo(_name,_cat2,_root,
										_description,_exchange,_exp_date,
										_currency,_priceScale,
										_pointValue,_minMovement,_minTick,_base_price
										);
									AddSymbolInfoDOM(_name,_cat2,_root,
										_description,_exchange,_exp_date,
										_currency,_priceScale,
										_pointValue,_minMovement,_minTick,_base_price
										);
									_name = String.Format("{0}{1}",item4[0],2);
									AddSymbolInfo(_name,_cat2,_root,
										_description,_exchange,_exp_date,
										_currency,_priceScale,
										_pointValue,_minMovement,_minTick,_base_price
										);
									AddSymbolInfoDOM(_name,_cat2,_root,
										_description,_exchange,_exp_date,
										_currency,_priceScale,
										_pointValue,_minMovement,_minTick,_base_price
										);
									// i from 2 to 12 gives month offsets 1 to 11, so eleven
									// month-coded contracts are added. Each description gets the
									// four-digit yyMM appended.
									for( int i = 2 ; i < 13 ; i++ )
									{
										string _value;
										// Uses the current local time, so the month codes depend
										// on when the list is built.
										_value = DateTime.Now.AddMonths(i-1).ToString("yyMM");
										string _xyy;
										_xyy = ParseUtils.yymm2xyy(_value);
										_name = String.Format("{0}{1}",item4[0],_xyy);
										AddSymbolInfo(_name,_cat2,_root,_description+_value,_exchange,_exp_date,
											_currency,_priceScale,
											_pointValue,_minMovement,_minTick,_base_price
											);
										AddSymbolInfoDOM(_name,_cat2,_root,_description+_value,_exchange,_exp_date,
											_currency,_priceScale,
											_pointValue,_minMovement,_minTick,_base_price
											);
									}
								}								
							}
							else if(_cat == 'F')
							{
								// Same field split as the option and stock branches. The root is
								// the header's group code, not the contract code.
								string[] item3 = item1[x].Split(new char[]{'|','.'});
								string[] item4 = item3[1].Split( new char[] { '|' } );
								_name = item3[0];
								_root = __cat2;
								_description = item4[0];
								_exchange = "TAIFEX";//期交所
								_exp_date = DateTime.Now;				
								// Contract attributes come from the root, such as TXF or MXF, not
								// from the individual contract code.
								GetContractDetail(_root,out _cat2,out _currency,out _priceScale,out _minMovement,out _minTick);
								_base_price = ParseUtils.PriceScaleCodes2Double(_priceScale) * _minTick;
								double _mst;//期交所提供的是大台乘數,須調整至小台
								_mst = 1000;
								AddSymbolInfo(_name,_cat2,_root,_description,_exchange,_exp_date,
									_currency,_priceScale,
									_minMovement,_minTick,
									_base_price,//tick 點值
									_mst//調整乘數
									);
								//期交所才需要進一步處理
								AddSymbolInfoDOM(_name,_cat2,_root,_description,_exchange,_exp_date,
									_currency,_priceScale,
									_minMovement,_minTick,
									_base_price,//tick 點值
									_mst//調整乘數
									);
								//期交所才需要進一步處理
								AddSymbolInfoOrder(_name,_cat2,_root,_description,_exchange,_exp_date,
									_currency,_priceScale,
									_minMovement,_minTick,
									_base_price,//tick 點值
									_mst//調整乘數
									);
								//期交所及各市場符號需加入1/2連續月
								if(1 == x && !_root.EndsWith("1"))
								{
									// Runs only for the first contract field of a header line. The
									// description comes from header piece 1, which is not the same
									// piece as the group code when the header has more than three
									// pieces.
									AddSymbolInfoConFutures(_root,_cat2,_root,
										item2[1],
										_exchange,_exp_date,
										_currency,_priceScale,
										_minMovement,_minTick,
										_base_price,//tick 點值
										_mst//調整乘數
										);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds foreign futures from every dictionary line whose exchange field is not TAIFEX.
		/// The letter argument is not read.
		/// </summary>
		private void FillListFromDictionary(char _cat)
		{
			string _name;
			SymbolCategory _cat2;
			string _root;
			string _description;
			string _exchange;
			DateTime _exp_date;
			string _currency;
			PriceScaleCodes _priceScale;
			double _minMovement;
			double _minTick;
			double _pointValue;
			double _base_price;
			lock(this)
			{
				// Walks the vendor-filtered dictionary built by LoadDictionary, so the constructor
				// order of LoadDictionary before FillList is required.
				foreach(KeyValuePair<string,string> _line in m_dictionary)
				{
					string[] item4 = _line.Value.Split(new char[]{';'});
					String _exchange2 = item4[2];
					// Exact, case-sensitive comparison. Exchange field 2 must exist, which needs
					// at least three fields.
					if( "TAIFEX" != _exchange2 )
					{
						_name = _line.Key+"1";
						_cat2 = SymbolCategory.eSC_FUTURE;
						_root = _line.Key;
						// With a '|' the description is the second piece, otherwise the whole
						// field.
						if(item4[1].Contains("|"))
						{
							_description = item4[1].Split( new char[] { '|' } )[1];
						}
						else
						{
							_description = item4[1];
						}
						_exchange = item4[2];
						_exp_date = DateTime.Now;				
						_currency = "USD";
						// Numeric fields are counted from the end of the line: point value at
						// length−7, minimum movement at −6, price-scale code at −5 and base price
						// at −4. A line must therefore have at least seven fields.
						_priceScale = (PriceScaleCodes)ParseUtils.Toint(item4[item4.Length -5]);
						double.TryParse(item4[item4.Length - 7],out _pointValue);
						double.TryParse(item4[item4.Length - 6],out _minMovement);
						// Minimum tick is the scale factor times the minimum movement. A failed
						// TryParse leaves 0, which gives a tick of 0.
						_minTick = ParseUtils.PriceScaleCodes2Double(_priceScale) *  _minMovement;
						double.TryParse(item4[item4.Length - 4],out _base_price);
						AddSymbolInfo(_name,_cat2,_root,
							String.Format("{0}連續月{1}",_description,1),_exchange,_exp_date,
							_currency,_priceScale,
							_pointValue,_minMovement,_minTick,
							_base_price
							);
						AddSymbolInfoDOM(_name,_cat2,_root,
							String.Format("{0}連續月{1}",_description,1),_exchange,_exp_date,
							_currency,_priceScale,
							_pointValue,_minMovement,_minTick,
							_base_price
							);
						//後兩碼
						_name = String.Format("{0}{1}",_line.Key,2);
						// Second continuous month uses the key followed by 2 and the description
						// followed by 連續月2.
						AddSymbolInfo(_name,_cat2,_root,
							String.Format("{0}連續月{1}",_description,2),_exchange,_exp_date,
							_currency,_priceScale,
							_pointValue,_minMovement,_minTick,
							_base_price
							);
						AddSymbolInfoDOM(_name,_cat2,_root,
							String.Format("{0}連續月{1}",_description,2),_exchange,_exp_date,
							_currency,_priceScale,
							_pointValue,_minMovement,_minTick,
							_base_price
							);
						// Eleven month-coded contracts for offsets 1 to 11 months from now, as in
						// the 'R' branch of FillList. The description is recomputed from field 1
						// on each pass.
						for( int i = 2 ; i < 13 ; i++ )
						{
							if(item4[1].Contains("|"))
							{
								_description = item4[1].Split( new char[] { '|' } )[1];
							}
							else
							{
								_description = item4[1];
							}
							string _value;
							// yyMM of the target month, converted by ParseUtils.yymm2xyy into the
							// suffix appended to the key.
							_value = DateTime.Now.AddMonths(i-1).ToString("yyMM");
							string _xyy;
							_xyy = ParseUtils.yymm2xyy(_value);
							_name = String.Format("{0}{1}",_line.Key,_xyy);
							AddSymbolInfo(_name,_cat2,_root,_description+_value,_exchange,_exp_date,
								_currency,_priceScale,
								_pointValue,_minMovement,_minTick,
								_base_price
								);
							AddSymbolInfoDOM(_name,_cat2,_root,_description+_value,_exchange,_exp_date,
								_currency,_priceScale,
								_pointValue,_minMovement,_minTick,
								_base_price
								);
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps a contract root to category, price scale, point value and minimum movement. Every
		/// branch assigns all outputs, and the currency is TWD unless a branch changes it. For
		/// example, TXF gives a future with BASECODE_E, point value 200 and minimum movement 1.
		/// </summary>
		private void GetContractDetail(
			string _root,
			out SymbolCategory _cat,
			out string _currency,
			out PriceScaleCodes _price_scale,
			out double _point_value,
			out double _min_movement
			)
		{
			//除上證試用,皆假設以TWD計
			_currency = "TWD";//基本上是台幣交易
			// Default minimum movement. Branches that need another step overwrite it.
			_min_movement   = 1;
			// The match is exact and case-sensitive. Any unlisted root, including stock and index
			// codes, takes the default branch.
			switch(_root)
			{
				/////////////////只近不遠
				case "TXF":
				{
					_cat = SymbolCategory.eSC_FUTURE;
					_price_scale  = PriceScaleCodes.BASECODE_E;
					_point_value = 200.0;
					break;
				}
				case "EXF"://電子期貨
				{
					_cat = SymbolCategory.eSC_FUTURE;
					_price_scale  = PriceScaleCodes.BASECODE_M;
					_point_value = 4000;
					_min_movement = 5;
					break;
				}
				case "FXF"://金融期貨
				{
					_cat = SymbolCategory.eSC_FUTURE;
					_price_scale = PriceScaleCodes.BASECODE_I;
					_point_value = 1000;
					_min_movement   = 2;
					break;
				}
				case "MXF":
				case "MX1":
				case "MX2":
				case "MX4":
				case "MX5":
				{
					_cat = SymbolCategory.eSC_FUTURE;//2007/6/25由 micro-option改
					_price_scale = PriceScaleCodes.BASECODE_E;
					_point_value = 50;
					break;
				}
				/////選擇權
				case "TXO":
				case "TX1":
				case "TX2":
				case "TX3":
				case "TX4":
				case "TX5":
				{
					_cat         = SymbolCategory.eSC_INDEXOPTION ;
					_price_scale = PriceScaleCodes.BASECODE_I;
					_point_value = 50.0;
					break;
				}
				//非純現貨指數
				case "TEO"://電子選擇權	
				{
					_cat         = SymbolCategory.eSC_INDEXOPTION ;
					_price_scale = PriceScaleCodes.BASECODE_N;
					_point_value = 1000.0;
					_min_movement = 5;
					break;
				}
					
				case "TFO"://金融選擇權
				{
					_cat         = SymbolCategory.eSC_INDEXOPTION ;
					_price_scale = PriceScaleCodes.BASECODE_M;
					_point_value = 250.0;
					_min_movement = 2;
					break;
				}
					
				case "XIO"://非金電選擇權
				{
					_cat         = SymbolCategory.eSC_INDEXOPTION ;
					_price_scale = PriceScaleCodes.BASECODE_I;
					_point_value = 25.0;
					_min_movement= 2;
					break;
				}
				case "GTO":
				{
					_cat         = SymbolCategory.eSC_INDEXOPTION ;//2007/09/10 增加櫃買選擇權
					_price_scale = PriceScaleCodes.BASECODE_N;
					_point_value = 1000.0;
					_min_movement= 5;
					break;
				}
				case "TGO":
				{
					_cat         = SymbolCategory.eSC_FUTUREOPTION ;//2007/09/10 增加台指選股權
					_price_scale = PriceScaleCodes.BASECODE_I;
					_point_value = 50.0;
					_min_movement= 5;
					break;
				}				
				case "MSO"://滬深300小型選擇權
				{
					_cat         = SymbolCategory.eSC_INDEXOPTION ;
					// The only root in this switch whose currency is USD.
					_currency    = "USD";//以美金交易
					_price_scale = PriceScaleCodes.BASECODE_N;
					_point_value = 20.0;
					_min_movement = 5;
					break; 
				}
				//////股票選擇權
				case "CAO":
				case "CBO":
				case "CCO":
				case "CDO":
				case "CEO":
				case "CFO":
				case "CGO":
				case "CHO":
				case "CJO":
				case "CKO":
				case "CLO":
				case "CMO":
				case "CNA":
				case "CNO":
				case "CQO":
				case "CRO":
				case "CSO":
				case "CTO":
				case "CVO":
				case "CXO":
				case "CZO":
				case "DAO":
				case "DBO":
				case "DCO":
				case "DDO":
				case "DEO":
				case "DFO":
				case "DGO":
				case "DHO":
				case "DIO":
				case "DJO":
				case "DKO":
				case "DLO":
				case "DNO":
				case "DOO":
				case "DPO":
				case "DQO":
				case "DSO":
				case "DTO":
				case "DUO":
				case "DVO":
				case "DWO":
				case "DXO":
				case "LOO":
				{
					_cat = SymbolCategory.eSC_STOCKOPTION ;
					_price_scale = PriceScaleCodes.BASECODE_M;
					_point_value =2000.0;
					_min_movement = 1;
					break;
				}
				// Fallback for every other root: a future with BASECODE_M, point value 1 and
				// minimum movement 1.
				default:
				{
					_cat = SymbolCategory.eSC_FUTURE;
					_price_scale = PriceScaleCodes.BASECODE_M;
					_point_value = 1;
					break;
				}
			}
		}

		//------------------------------------------------------ GetOptionDetail
		// 將期交所所提供的符號基本資料再細分
		private void GetOptionDetail(string _name,out string option_type,out double _strike_price,out string _interval_date)
		{
			// The option code must have at least three characters. The first three are its root,
			// and Substring throws on a shorter name.
			string option_first = _name.Substring(0,3);
			// Call is the default. Only the single-letter month codes M to X below switch the type
			// to put.
			option_type = "C";
			// Up to five characters after the root are parsed as the strike. For a code like
			// TXO09500L5 that is 09500, which gives 9500.
			_strike_price = ParseUtils.Tofloat(_name.Substring(3,Math.Min(5,_name.Length -3)));
			//data in 技術分析報價 and 相關市場連動報價
			if( "TXO"!= option_first && "TX1"!= option_first && "TX2"!= option_first && "TX3"!= option_first && "TX4"!= option_first && "TX5"!= option_first && "TFO"!= option_first && "XIO"!= option_first && "TGO" != option_first)//相關市場報價
			{
				// For roots outside the listed set, the parsed strike is divided by 10, so 09500
				// becomes 950.
				_strike_price = _strike_price /10;//相關市場報價 在已調整至小台跟大台位數
			}
			// Second-to-last character is the month letter and the last character is the one-digit
			// year, used by the single-letter branch.
			string _interval_option = _name.Substring(_name.Length -2,1);
			string _interval_option_year = _name.Substring(_name.Length -1,1);
			// A nonzero reading of the last four characters is taken as yymm: the month is the
			// last two characters and the year the two before them.
			if(3 < _name.Length && ( 0!=ParseUtils.Toint(_name.Substring(_name.Length -4 ) ) ) ) // 月份為xx/XX
			{
				_interval_date = _name.Substring(_name.Length -2);
				_interval_option_year = _name.Substring(_name.Length -4,2);
			}
			else if((_name.Length - option_first.Length) == 1)
			{
				_interval_date = "12";//為12月
				_interval_option_year = "50";
			}
			else if(ElsaVia.fenviviaBase.Instrument.ExtractSymbolName(1, _name) == " " && 0!=ParseUtils.Toint(_name.Substring(_name.Length -1 ) ) ) // 月份為x
			{
				switch(_interval_option)
				{
					// A to L map to call months 01 to 12.
					case "A"://jan
						_interval_date = "01";
						break;
					case "B"://feb
						_interval_date = "02";
						break;
					case "C"://mar
						_interval_date = "03";
						break;
					case "D"://apr
						_interval_date = "04";
						break;
					case "E"://may
						_interval_date = "05";
						break;
					case "F"://jun
						_interval_date = "06";
						break;
					case "G"://jul
						_interval_date = "07";
						break;
					case "H"://aug
						_interval_date = "08";
						break;
					case "I"://sep
						_interval_date = "09";
						break;
					case "J"://oct
						_interval_date = "10";
						break;
					case "K"://nov
						_interval_date = "11";
						break;
					case "L"://dec
						_interval_date = "12";
						break;
					// M to X map to put months 01 to 12.
					case "M"://jan
						_interval_date = "01";
						option_type = "P";
						break;
					case "N"://feb
						_interval_date = "02";
						option_type = "P";
						break;
					case "O"://mar
						_interval_date = "03";
						option_type = "P";
						break;
					case "P"://apr
						_interval_date = "04";
						option_type = "P";
						break;
					case "Q"://may
						_interval_date = "05";
						option_type = "P";
						break;
					case "R"://jun
						_interval_date = "06";
						option_type = "P";
						break;
					case "S"://jul
						_interval_date = "07";
						option_type = "P";
						break;
					case "T"://aug
						_interval_date = "08";
						option_type = "P";
						break;
					case "U"://sep
						_interval_date = "09";
						option_type = "P";
						break;
					case "V"://oct
						_interval_date = "10";
						option_type = "P";
						break;
					case "W"://nov
						_interval_date = "11";
						option_type = "P";
						break;
					case "X"://dec
						_interval_date = "12";
						option_type = "P";
						break;
					// Any other letter gives December with one-digit year 9.
					default:
						_interval_date = "12";
						_interval_option_year = "9";
						break;
				}
			}
			else//其他情況
			{
				// Codes matching no form get December with year 50.
				_interval_date = "12";//為12
				_interval_option_year = "50";
			}
			string now_yyear;//西元年末兩碼
			// Two-digit current year, read with the invariant culture so the digits do not depend
			// on the local calendar.
			now_yyear = DateTime.Now.ToString("yy", DateTimeFormatInfo.InvariantInfo);
			int year;
			if(2 == _interval_option_year.Length)
			{
				// A two-digit year is prefixed with the current century digits, so 50 becomes the
				// year 50 of this century.
				year = ParseUtils.Toint(String.Format("{0}{1}",DateTime.Now.ToString("yyyy", DateTimeFormatInfo.InvariantInfo).Substring(0,2),_interval_option_year));
			}
			else if(ParseUtils.Toint(now_yyear.Substring(now_yyear.Length -1,1)) >  ParseUtils.Toint(_interval_option_year))//已解決跨年問題
			{
				// A one-digit year below the current year's last digit rolls into the next decade.
				// If the current year ends in 8 and the code is 3, the result is the current year
				// + 10 − 8 + 3, which is five years ahead.
				year = DateTime.Now.Year + 10 - ParseUtils.Toint(now_yyear.Substring(now_yyear.Length -1,1)) + ParseUtils.Toint(_interval_option_year);
			}
			else
			{
				// Otherwise the year stays in the current decade. If the current year ends in 8
				// and the code is 9, the result is the current year − 8 + 9, which is one year
				// ahead.
				year = DateTime.Now.Year - ParseUtils.Toint(now_yyear.Substring(now_yyear.Length -1,1)) + ParseUtils.Toint(_interval_option_year);
			}
			// The result is the year digits, the two-digit month, then that month's day count. For
			// month 04 the string ends in 0430, and DaysInMonth accounts for leap years in
			// February.
			_interval_date = String.Concat(year.ToString(),_interval_date,DateTime.DaysInMonth(year,ParseUtils.Toint(_interval_date)));
		}

		//------------------------------------------------------ LoadFutureDefaultList
		private void LoadFutureDefaultList()
		{
		}

		//---------------------------------------------common helper function
		private void LoadIndexDefaultList()
		{
		}
		# endregion

		#endregion
	}
}
