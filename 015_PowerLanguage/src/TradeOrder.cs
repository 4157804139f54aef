/*
 * Record of one filled order within a trade: price, bar number, time, contract count, name, action
 * and category. The constructor sets all of them once, and the properties have private setters, so
 * a TradeOrder never changes afterwards.
 */
namespace PowerLanguage {
	using System;

	/// <summary>
	/// Represent specific order inside a specific trade.
	/// </summary>
	public sealed class TradeOrder : ITradeOrder {
		/// <summary>
		/// Description
		/// </summary>
		/// <param name="price">Price</param>
		/// <param name="barNumber">Bar number</param>
		/// <param name="time">Trade completion time</param>
		/// <param name="lots">Number of the trading volume contracts</param>
		/// <param name="name">Order name</param>
		/// <param name="action">Buy, Sell, SellShort, BuyToCover</param>
		/// <param name="category">Market, Limit, Stop, StopLimit</param>
		public TradeOrder(double price, int barNumber, DateTime time, int lots, string name, EOrderAction action, OrderCategory category) {
			// Values are stored as given, without checks. Unlike Order, a null or empty name is
			// kept rather than replaced by the action name, and a name over 20 characters is not
			// shortened.
			Price = price;
			BarNumber = barNumber;
			Time = time;
			// The lots argument becomes the Contracts property, which is a plain int rather than
			// the Contracts struct that Order uses.
			Contracts = lots;
			Name = name;
			Action = action;
			Category = category;
		}

        /// <summary>
        /// Trade completion price
        /// </summary>
        public double Price { get; private set; }

        /// <summary>
        /// Bar's number on which happen
        /// </summary>
        public int BarNumber { get; private set; }

        /// <summary>
        /// Date and the trade completion time
        /// </summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// The number of contracts per trade
        /// </summary>
        public int Contracts { get; private set; }

        /// <summary>
        /// Order name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Shows where deal appeared as a result of the type of action, for example, Sell, Buy, SellShort, BuyToCover
        /// </summary>
        public EOrderAction Action { get; private set; }

        /// <summary>
        ///  The type of the order which initiates trading volume
        /// </summary>
        public OrderCategory Category { get; private set; }
    } // TradeOrder
} // PowerLanguage
