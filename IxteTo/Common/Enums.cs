namespace IxteTo.Common
{
    // one state under the spellings the parts use
    public enum EConnectionStates : int
    {
        ST_NOT_INITIALIZED = 0,
        ST_NOT_CONNECTED = 1,
        ST_CONNECT_PENDING = 2,
        ST_CONNECTING = 3,
        ST_TCP_AVAILABLE = 4,
        ST_HTTP_AVAILABLE = 5,
        ST_CONNECTED = 6,

        Uninitialized = ST_NOT_INITIALIZED,
        ConnectionFailure = ST_NOT_CONNECTED,
        HostOnline = ST_TCP_AVAILABLE,
        NewsOnline = ST_HTTP_AVAILABLE,
        Online = ST_CONNECTED,
        csConnected = ST_CONNECTED,
        LoggedIn = ST_CONNECTED,
    }

    // values of the host's message types (information, warning, error)
    public enum EMessageCodes : int
    {
        Info = 0,
        NewsStop = 1,
        BrokerFailure = 2,
        NewsOK = 0,
    }

    public enum EMessageAddressee : int
    {
        AllAppSessions = 0,
        GUIOnly = 1,
    }
}
