/*
 * Declares the contract of the LMAX connector. A server gives access to the connection, trading,
 * trading data and symbology. Symbology in turn exposes the real-time, history and market-view
 * feeds. Every entity collection shares ICollectionItems, which raises typed events and also
 * packed byte-array events for the same adds, changes and deletes. The callback delegates carry
 * the data that these feeds deliver.
 */
using System;
using System.Collections.Generic;

namespace LMAX.Common
{
    /// <summary>
    /// Receives both the old and the new state, so a handler can react to specific transitions.
    /// </summary>
    public delegate void TConnectionStateChanged(ConnectionState _old_state,
                                                                            ConnectionState _new_state);
    /// <summary>
    /// Carries the items packed into one byte array, an alternative to the typed item events.
    /// </summary>
    public delegate void TItemsChangedLL(byte[] _packed_items);
    public delegate void TItemsChanged<T>(params T[] _items);
    /// <summary>
    /// The flag tells the sink whether this is the last chunk of the history data.
    /// </summary>
    public delegate void TOnHistory(byte[] data, bool _complete);
    public delegate void TOnRealTime(params RTTick[] data);
    public delegate void TOnDOM(byte[] data);
    public delegate void TOnStatusLine(StatusLine data);

    public enum ConnectionState
    {
        Connected,
        Disconnected,
        ReConnecting,
    }

    /// <summary>
    /// Flag values: BID_ASK is 3, the union of BID and ASK. Code that tests with == (as
    /// MarketViewData.Update does) treats BID_ASK as neither bid nor ask.
    /// </summary>
    [Flags]
    public enum FieldType
    {
        BID = 1,
        ASK = 2,
        TRADE = 4,
        BID_ASK = BID | ASK,
    }

    /// <summary>
    /// Values start at 1, so a default OrderCategory of 0 is not a named category.
    /// </summary>
    public enum OrderCategory
    {
        // Must be executed immediately
        Market = 1,

        Stop = 2,

        // execute when price is at or better
        Limit = 3,
    }

    public enum OrderAction
    {
        Buy = 1,
        Sell = 2
    }

    public interface IConnector
    {
        bool IsLoggedIn { get; }

        void Login(LoginParams _params);

        void AccureLogin();

        void Logout();

        ConnectionState State { get; }

        string LoggedInUserName { get; }

        event TConnectionStateChanged ConnectionStateChanged;

        LoginParams Params { get; }
    }

    /// <summary>
    /// Returns a server for given login parameters, or a default one. Both the accessor and each
    /// server are IDisposable.
    /// </summary>
    public interface ILMAXServerAccessor : IDisposable
    {
        ILMAXServer Server(LoginParams _params);

        ILMAXServer DefaultServer { get; }
    }

    public interface ILMAXServer : IDisposable
    {
        IConnector Connection { get; }

        ITrading Trading { get; }

        ITradingData TradingData { get; }

        ISymbology Symbology { get; }

        ISymbolFinder SymbolFinder { get; }
    }

    public interface ISymbolFinder
    {
        Instrument GetByName(string _name);
    }

    /// <summary>
    /// Combines the instrument collection with lookup by name and by asset class. It also exposes
    /// the three market-data feeds and signals when the symbols have loaded.
    /// </summary>
    public interface ISymbology : ICollectionItems<Instrument>, ISymbolFinder
    {
        List<Instrument>    GetByAsset(params string[] _asset_class);

        IRealTimeData       RT { get; }

        IHistoryData        History { get; }

        IMarketViewData     MarketView { get; }

        event EventHandler  SymbolsLoaded;

        bool                IsLoaded { get; }
    }

    public interface IRequestInfo
    {
        Instrument Instrument { get; }

        FieldType Field { get; }

        IxteTo.DataFeeds.Resolution Resolution { get; }

        bool IsDaily { get; }

        IxteTo.DataFeeds.Sessions Sessions { get; }
    }

    /// <summary>
    /// The longer overloads add flags for skipping the current state and for high priority.
    /// Unsubscribing takes the same request and sink pair that was used to subscribe.
    /// </summary>
    public interface IRealTimeData
    {
        void    SubscribeToRT(RTDataRequest _request, TOnRealTime _sink);
        void    SubscribeToRT(RTDataRequest _request, TOnRealTime _sink, bool _dont_fire_cur_state);
        void    SubscribeToRT(RTDataRequest _request, TOnRealTime _sink, bool _dont_fire_cur_state,
            bool _high_priority);

        void    UnSubscribeFromRT(RTDataRequest _request, TOnRealTime _sink);


        void    SubscribeDOM(DomRequest _request, TOnDOM _sink);
        void    UnSubscribeDOM(DomRequest _request, TOnDOM _sink);


        void    SubscribeSL(StatusLineRequest _request, TOnStatusLine _sink);
        void    UnSubscribeSL(StatusLineRequest _request, TOnStatusLine _sink);
    }

    public interface IHistoryData
    {
        /// <summary>
        /// Stopping takes the same request and sink pair that was passed to LoadData.
        /// </summary>
        void    LoadData(HDataRequest _params, TOnHistory _sink);
        void    StopLoadData(HDataRequest _params, TOnHistory _sink);
    }

    public interface ITrading
    {
        string  PlaceOrder(OrderPlaceParams _params);
        void    CancelOrder(string _id);
    }

    public interface ITradingData
    {
        IAccounts Accounts { get; }

        IAccountBalance AccountBalance { get; }

        IPositions Positions { get; }

        IOrders Orders { get; }
    }

    public interface IAccounts : ICollectionItems<Account> { }
    public interface IAccountBalance : ICollectionItems<AccountBalance> { }
    public interface IPositions : ICollectionItems<Position> { }
    public interface IOrders : ICollectionItems<Order> { }
    public interface IMarketViewData : ICollectionItems<MarketViewData> { }

    /// <summary>
    /// The constraint makes every item an IEntity with a string ID, which GetByID, TryGetByID and
    /// Exists look items up by.
    /// </summary>
    public interface ICollectionItems<T> where T : IEntity<T>
    {
        T[]     Items { get; }

        T       GetByID(string _id);

        bool    TryGetByID(string _id, out T _result);

        bool    Exists(string _id);

        event   TItemsChanged<T>    Added;
        event   TItemsChanged<T>    Changed;
        event   TItemsChanged<T>    Deleted;

        // high performance versions
        event   TItemsChangedLL     AddedLL;
        event   TItemsChangedLL     ChangedLL;
        event   TItemsChangedLL     DeletedLL;
    }

    public interface IEntity<T> : IComparable<T>, IEquatable<T>, ICloneable<T>
    {
        string ID { get; }
    }

    /// <summary>
    /// Adds a typed Clone that hides the object-returning ICloneable.Clone, so implementers provide
    /// both.
    /// </summary>
    public interface ICloneable<T> : ICloneable
    {
        new T Clone();
    }

    /// <summary>
    /// Shared by Bar and RTTick so that timestamped records can be checked for validity in the same
    /// way.
    /// </summary>
    public interface IBarBase
    {
        DateTime Time { get; }

        bool Valid { get; }
    }

    public interface IProcessingCtx
    {
        void    Async(IxteTo.ActiveObject.TVoidFunc _lamda);
    }
}
