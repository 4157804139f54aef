/*
 * Record of one trade: an entry fill, an optional exit fill, the profit and the commission. A null
 * exit marks the trade as open. A trade is closed by building a new Trade from the open one plus
 * an exit order; this copies the open trade's entry and leaves the original object unchanged. The
 * trade's direction comes from the entry order's action through Order.IsLongAction.
 */
namespace PowerLanguage {
	/// <summary>
	/// Trade order.
	/// </summary>
	/// <see cref="TradeOrder"/>
	public sealed class Trade : ITrade {
		/// <summary>Initializes a new instance of the <see cref="T:Trade" /> class.</summary>
		/// <param name="entry">The entry ordr.</param>
		/// <param name="Profit_value">The profit value.</param>
		/// <param name="Commission_value">The commission value.</param>
		public Trade(ITradeOrder entry, double Profit_value, double Commission_value) : this(entry, null, Profit_value, Commission_value) {
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Trade" /> class.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <param name="exit">The exit order.</param>
        /// <param name="Profit_value">The profit value.</param>
        /// <param name="Commission_value">The commission value.</param>
		public Trade(ITradeOrder entry, ITradeOrder exit, double Profit_value, double Commission_value) {
			// None of the constructors check for null. A null entry is stored as given, and then
			// IsOpen and IsLong both report false.
			EntryOrder = entry;
			ExitOrder = exit;
			Profit = Profit_value;
			CommissionValue = Commission_value;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="Trade" /> class.
        /// </summary>
        /// <param name="openTrade">The open trade.</param>
        /// <param name="exit">The exit order.</param>
        /// <param name="Profit_value">The profit value.</param>
        /// <param name="Commission_value">The commission value.</param>
		public Trade(ITrade openTrade, ITradeOrder exit, double Profit_value, double Commission_value)
			: this(openTrade.EntryOrder, exit, Profit_value, Commission_value) {
		}

        /// <summary>
        /// Gets the order to open a position.
        /// </summary>
        /// <value>Entry order trade.</value>
        public ITradeOrder EntryOrder { get; private set; }

        /// <summary>
        /// Gets the order to close the position.
        /// </summary>
        /// <value>The exit order trade.</value>
        public ITradeOrder ExitOrder { get; private set; }

        /// <summary>
        /// Gets received by the trader profit.
        /// </summary>
        /// <value>Profit by trade.</value>
        public double Profit { get; private set; }

        /// <summary>
        /// Gets the commission.
        /// </summary>
        /// <value>The commission.</value>
        public double CommissionValue { get; private set; }

        /// <summary>
        /// Gets whether the trade is open.
        /// </summary>
        public bool IsOpen {
            // A trade is open when it has an entry and no exit yet, as with one built by the
            // entry-only constructor. A trade with neither order is not open.
            get { return (null != EntryOrder && null == ExitOrder); }
        }

        /// <summary>
        /// Gets whether the trade is Long.
        /// </summary>
        public bool IsLong {
            // A Buy entry gives true and a SellShort entry gives false. The exit order is never
            // consulted, so the result is the same before and after the trade closes.
            get { return (null != EntryOrder && Order.IsLongAction(EntryOrder.Action)); }
        }
	} // Trade
} // PowerLanguage
