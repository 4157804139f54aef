/*
 * Describes and builds orders. Contracts pairs a contract count with whether it comes from the
 * default setup or from the user. Order bundles a name, action, category, Contracts, send timing
 * and exit info, and classifies its action as entry or exit and as long or short. OrderCreator
 * turns SOrderParameters into an Order for each order kind, passes it to the subclass's
 * CreateOrder, and casts the result to the interface that kind returns. Order and Contracts cannot
 * change after construction.
 */
namespace PowerLanguage {
	using System;

	/// <summary>Contracts that should be sent in the order to the broker</summary>
	public struct Contracts {
		/// <summary>
		/// Setup for an order contracts
		/// </summary>
		public enum EContractsType {
			/// <summary>
			/// Contracts specified in the chart/system profile
			/// </summary>
			Default,
			/// <summary>
			/// Contracts specified by the user
			/// </summary>
			UserSpecified
		} // EContractsType

		/// <summary>
		/// Initializing by default works only for Setup = Default
		/// </summary>
		/// <param name="contracts">Num of contracts</param>
		/// <param name="type">EContractsType.Default or EContractsType.UserSpecified</param>
		private Contracts(int contracts, EContractsType type) {
			// The constructor is private, so the static members below are the only way to build a
			// non-default value. default(Contracts) has 0 contracts and Type Default, the first
			// enum member, which makes it equal to Contracts.Default.
			Contract = contracts;
			Type = type;
		}

        /// <summary>Contract is specified by the user</summary>
        public bool IsUserSpecified {
            // For the two declared enum values, exactly one of IsUserSpecified and IsDefault is
            // true.
            get { return EContractsType.UserSpecified == Type; }
        }

        /// <summary>Contract is specified by default</summary>
        public bool IsDefault {
            get { return EContractsType.Default == Type; }
        }

        /// <summary>Contract's Setup is Default</summary>
        public static Contracts Default {
			get {
				// The count is 0 here, and the same is true of UserSpecified below, so Type is the
				// only difference between the two.
				return new Contracts(0, EContractsType.Default);
			}
		}

		/// <summary>Creates object with ContractsSetup == ContractsSetupType.UserSpecified</summary>
		/// <param name="num">Contract</param>
		/// <returns>Returns object</returns>
		public static Contracts CreateUserSpecified(int num) {
			// The only factory that carries a count: CreateUserSpecified(5) gives Contract 5 and
			// Type UserSpecified. No range check is made, so zero or negative counts are kept as
			// given.
			return new Contracts(num, EContractsType.UserSpecified);
		}

		/// <summary>Contract's Setup is UserSpecified</summary>
		public static Contracts UserSpecified {
			get { return new Contracts(0, EContractsType.UserSpecified); }
		}

		/// <summary>Order contract</summary>
		public readonly int Contract;
		/// <summary>Contracts setup type</summary>
		public readonly EContractsType Type;
	} // Contracts

	///  <summary>
	///  Order Info
	/// Three types orders:
	///  Stop - at the order execution stowing stop order and it becoming as market
	///  Limit - order executes at specified price or less price (for buying) and the best price (for selling)
	///  StopLimit - order stows in the stop order and becoming to the limit order which have to be executed at specified price or less price (for buying) and the best price (for selling)
	///  </summary>
	public sealed class Order {
		/// <summary>Order's info</summary>
		readonly OrderExit      m_exitInfo;
		/// <summary>Order's name</summary>
		readonly string         m_name;
		/// <summary>Order's action</summary>
		readonly EOrderAction   m_action;
		/// <summary>Order's category</summary>
		readonly OrderCategory  m_category;
		/// <summary>In the order supposed number of the contracts which have to be executed</summary>
		readonly Contracts      m_lots;
		/// <summary> If true the order sends in the system on the close of the current bar and tests on fill on the next bar open, in another case the order sends to the system immediately and tests on fill on a current bar</summary>
		readonly bool           m_openNextBar;

        /// <summary>Create a new order's object</summary>
        /// <param name="name">Order's name</param>
        /// <param name="action">Order's type action</param>
        /// <param name="category">Order's type</param>
        /// <param name="lots">Order's size</param>
        /// <param name="openNextBar">Flag shows when the order to send (openNextBar == true - send on the close of the current bar, openNextBar == false - send right now)</param>
        /// <param name="exitInfo">Additional information for exit order</param>
        public Order(string name, EOrderAction action, OrderCategory category, Contracts lots, bool openNextBar, OrderExit exitInfo) {
			// A null or empty name falls back to the action's enum name, so a Buy order with no
			// name is called "Buy".
			m_name = string.IsNullOrEmpty(name) ? action.ToString() : name;
			// Names longer than 20 characters are cut to their first 20, so a 25-character name
			// loses its last 5.
			if (m_name.Length > 20)
				m_name = m_name.Substring(0, 20);
			m_action = action;
			m_category = category;
			m_lots = lots;
			m_openNextBar = openNextBar;
			m_exitInfo = exitInfo;
		} // Order

        /// <summary>Order's name</summary>
        public string Name {
            get { return m_name; }
		} // Name

        /// <summary>Order's type action</summary>
        public EOrderAction Action {
            get { return m_action; }
		} // Action

        /// <summary>Order's type</summary>
        public OrderCategory Category {
            get { return m_category; }
		} // Category

        /// <summary>Order's size</summary>
        public Contracts Contracts {
            get { return m_lots; }
		} // Contracts

        /// <summary>Flag shows when the order to send (OnClose == true - send on the close of the current bar, OnClose == false send right away)</summary>
        public bool OnClose {
            // Returns the negation of the openNextBar flag given to the constructor. Among the
            // OrderCreator builders only MarketThisBar passes false, so only its orders report
            // true.
            get { return !m_openNextBar; }
		} // OnClose

        /// <summary>Additional information for exit order</summary>
        public OrderExit OrderExit {
            get { return m_exitInfo; }
		} // OrderExit

        /// <summary>Returns true if this is an entry action</summary>
        public bool IsEntry {
            // Entry versus exit and long versus short are both derived from Action alone;
            // Category, Contracts and the exit info play no part.
            get { return (IsEntryAction(Action)); }
        }

        /// <summary>Returns true if this is an exit action</summary>
        public bool IsExit {
            // Any action other than Buy or SellShort counts as an exit.
            get { return !IsEntry; }
        }

        /// <summary>Returns true if this is an long action</summary>
        public bool IsLong {
            get { return (IsLongAction(Action)); }
        }

        /// <summary>Returns true if this is an short action</summary>
        public bool IsShort {
            // Any action other than Buy or Sell counts as short.
            get { return !IsLong; }
        }

        /// <summary>Returns true if this is an entry action</summary>
        /// <param name="Action">Order's type action</param>
        public static bool IsEntryAction(EOrderAction Action) {
            // Buy and SellShort open positions, and every other action is treated as closing one.
            return EOrderAction.Buy == Action
                || EOrderAction.SellShort == Action;
        }

        /// <summary>Returns true if this is an long action</summary>
        /// <param name="Action">Order's type action</param>
        public static bool IsLongAction(EOrderAction Action) {
            // Buy and Sell both count as long, because Buy opens a long position and Sell is a
            // non-entry action on the same side. The flag therefore names the side of the
            // position, not whether the action buys or sells.
            return EOrderAction.Buy == Action
                || EOrderAction.Sell == Action;
        }
    } // Order

    /// <summary>
    /// Broker funstionality. Makes order creation and management of already created orders. Depending on the selected in the properties broker's name
    /// he selects which OrderCreator class must be used.
    /// </summary>
    /// <see cref="IOrderCreator"/>
    public abstract class OrderCreator : IOrderCreator {
        /// <summary>Create new order</summary>
        /// <param name="info">Order's info</param>
        /// <returns>Returns new order</returns>
        protected abstract IOrderObject CreateOrder(Order info);

        #region IOrderCreator Members
        /// <summary>
        /// Order Builder for market order at the next bar
        /// </summary>
        /// <param name="orderParams">order params</param>
        /// <returns>Returns interface for canceling and managing of the order</returns>
        IOrderMarket IOrderCreator.MarketNextBar(SOrderParameters orderParams) {
            // The market order is queued for the next bar with openNextBar true. The cast requires
            // CreateOrder to return an object that implements IOrderMarket, otherwise an
            // InvalidCastException is thrown.
            return (IOrderMarket)CreateOrder(new Order(orderParams.Name, orderParams.Action, OrderCategory.Market, orderParams.Lots, true, orderParams.ExitTypeInfo));
        } // MarketNextBar
        /// <summary>
        /// Order Builder for market order at the current bar
        /// </summary>
        /// <param name="orderParams">order params</param>
        /// <returns>Returns interface for ctnceling and managing of the order</returns>
        IOrderMarket IOrderCreator.MarketThisBar(SOrderParameters orderParams) {
            // The only builder that passes openNextBar false, which makes the order's OnClose read
            // true.
            return (IOrderMarket)CreateOrder(new Order(orderParams.Name, orderParams.Action, OrderCategory.Market, orderParams.Lots, false, orderParams.ExitTypeInfo));
        } // MarketThisBar
        /// <summary>
        /// Order Builder for stop order
        /// </summary>
        /// <param name="orderParams">order params</param>
        /// <returns>Returns interface for canceling and managing of the order</returns>
        IOrderPriced IOrderCreator.Stop(SOrderParameters orderParams) {
            // Stop, Limit and StopLimit all pass openNextBar true; they differ only in
            // OrderCategory and in the interface the result is cast to.
            return (IOrderPriced)CreateOrder(new Order(orderParams.Name, orderParams.Action, OrderCategory.Stop, orderParams.Lots, true, orderParams.ExitTypeInfo));
        } // Stop
        /// <summary>
        /// Order Builder for limit order
        /// </summary>
        /// <param name="orderParams">order params</param>
        /// <returns>Returns interface for ctnceling and managing of the order</returns>
        IOrderPriced IOrderCreator.Limit(SOrderParameters orderParams) {
            // Limit shares IOrderPriced with Stop, so whatever CreateOrder returns for the Limit
            // category must implement that interface too.
            return (IOrderPriced)CreateOrder(new Order(orderParams.Name, orderParams.Action, OrderCategory.Limit, orderParams.Lots, true, orderParams.ExitTypeInfo));
        } // Limit
        /// <summary>
        /// Order Builder for stop limit order
        /// </summary>
        /// <param name="orderParams">order params</param>
        /// <returns>Returns interface for ctnceling and managing of the order</returns>
        IOrderStopLimit IOrderCreator.StopLimit(SOrderParameters orderParams) {
            // The result must implement IOrderStopLimit. Order itself holds no price for any
            // category.
            return (IOrderStopLimit)CreateOrder(new Order(orderParams.Name, orderParams.Action, OrderCategory.StopLimit, orderParams.Lots, true, orderParams.ExitTypeInfo));
        } // StopLimit
        #endregion
    } // OrderCreator
} // PowerLanguage
