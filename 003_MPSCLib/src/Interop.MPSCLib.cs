/*
 * Wraps a COM control so .NET code can call its dispatch methods and handle its six events. Calls
 * on MPSCClass go by DispId through IDispatch to the control. When a handler is added to one of
 * the class's events, the runtime, guided by the ComEventInterface attribute on
 * _DMPSCEvents_Event, calls the matching add accessor on _DMPSCEvents_EventProvider. That accessor
 * creates a _DMPSCEvents_SinkHelper, registers it with Advise on the control's connection point,
 * and keeps it in a list together with its cookie. The control then calls the sink's _DMPSCEvents
 * methods, and each sink forwards the call to its stored delegate. The connection point and the
 * sink list are shared state, locked on the provider instance; removing the last sink releases
 * them.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MPSCLib
{
    /// <summary>
    /// Each added handler gets its own sink. The provider sets exactly one delegate field on it,
    /// matching the event the handler was added to. A connection point calls every advised sink, so
    /// a single OnConnect from the control reaches every helper. Only helpers whose OnConnect
    /// delegate is non-null pass the call on; the others do nothing.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DMPSCEvents_SinkHelper : _DMPSCEvents
    {
        /// <summary>
        /// Each delegate field stays null unless the provider's add accessor for that event assigns
        /// it. The null checks in the methods below depend on this.
        /// </summary>
        public _DMPSCEvents_OnConnectEventHandler m_OnConnectDelegate;
        public _DMPSCEvents_OnCloseEventHandler m_OnCloseDelegate;
        public _DMPSCEvents_OnBroadcastEventHandler m_OnBroadcastDelegate;
        public _DMPSCEvents_OnResponseEventHandler m_OnResponseDelegate;
        public _DMPSCEvents_OnSysMessageEventHandler m_OnSysMessageDelegate;
        public _DMPSCEvents_OnHandShakeEventHandler m_OnHandShakeDelegate;
        /// <summary>
        /// This is the cookie that Advise returns. The provider's remove accessor passes it to
        /// Unadvise to detach exactly this sink from the connection point.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// The control calls this through the connection point. The null check makes the call a
        /// no-op on helpers that were registered for some other event.
        /// </summary>
        public void OnConnect()
        {
            if (m_OnConnectDelegate != null)
            {
                m_OnConnectDelegate();
            }
        }

        public void OnClose()
        {
            if (m_OnCloseDelegate != null)
            {
                m_OnCloseDelegate();
            }
        }

        /// <summary>
        /// The SymbolItem reference from the control is handed to the delegate unchanged.
        /// </summary>
        public void OnBroadcast([MarshalAs(UnmanagedType.Interface)] SymbolItem Symbol)
        {
            if (m_OnBroadcastDelegate != null)
            {
                m_OnBroadcastDelegate(Symbol);
            }
        }

        /// <summary>
        /// Forwards the ResponseItem unchanged. Only helpers created by the OnResponse add accessor
        /// have this delegate set.
        /// </summary>
        public void OnResponse([MarshalAs(UnmanagedType.Interface)] ResponseItem Response)
        {
            if (m_OnResponseDelegate != null)
            {
                m_OnResponseDelegate(Response);
            }
        }

        /// <summary>
        /// Forwards the SysMessageItem unchanged to the delegate, if one is set.
        /// </summary>
        public void OnSysMessage([MarshalAs(UnmanagedType.Interface)] SysMessageItem SysMessage)
        {
            if (m_OnSysMessageDelegate != null)
            {
                m_OnSysMessageDelegate(SysMessage);
            }
        }

        public void OnHandShake()
        {
            if (m_OnHandShakeDelegate != null)
            {
                m_OnHandShakeDelegate();
            }
        }

        /// <summary>
        /// The constructor is internal, so code outside this assembly cannot create helpers. The
        /// provider creates them one per added handler. The explicit assignments restate the
        /// default zero and null values.
        /// </summary>
        internal _DMPSCEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnConnectDelegate = null;
            m_OnCloseDelegate = null;
            m_OnBroadcastDelegate = null;
            m_OnResponseDelegate = null;
            m_OnSysMessageDelegate = null;
            m_OnHandShakeDelegate = null;
        }
    }
    /// <summary>
    /// The runtime creates this provider for a control instance and routes the add and remove
    /// accessors of the six events here. All six accessor pairs share one connection point and one
    /// list of sinks.
    /// </summary>
    internal sealed class _DMPSCEvents_EventProvider : _DMPSCEvents_Event, IDisposable
    {
        /// <summary>
        /// Set once in the constructor. It is kept so that Init can look up the connection point
        /// again after the last handler has been removed.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds the sinks in the order they were added. It is null before the first Init and again
        /// after the last sink is removed. Because it is an untyped ArrayList, remove casts each
        /// entry back to the helper type.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// A null value means there is no live connection point. Every add accessor tests for null
        /// to decide whether to call Init first.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point for the interface id built below and starts an empty sink
        /// list. It is called only from the add accessors while they hold the lock. If
        /// FindConnectionPoint fails, interop raises the failure as an exception, which leaves
        /// through the add accessor; the finally block there still releases the lock.
        /// </summary>
        void Init()
        {
            IConnectionPoint tp = null;
            // The Guid(byte[]) constructor needs exactly 16 bytes. It reads the first three groups
            // in little-endian order.
            Guid tmp = new System.Guid(new byte[] { 221, 91, 43, 165, 16, 187, 206, 74, 176, 157, 200, 8, 232, 233, 239, 71 });
            m_ConnectionPointContainer.FindConnectionPoint(ref tmp, out tp);
            m_ConnectionPoint = (IConnectionPoint)tp;
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// OnConnect shows the pattern that all six events repeat; only the delegate field differs.
        /// Add registers one new sink per handler. Remove finds the first sink whose delegate for
        /// this event equals the handler and detaches it.
        /// </summary>
        public event _DMPSCEvents_OnConnectEventHandler OnConnect
        {
            add
            {
                // Locking on the provider makes the Init check, Advise and the list update one
                // step. Without it, two threads adding handlers at once could both run Init.
                System.Threading.Monitor.Enter(this);
                try
                {
                    // Initialization is lazy: it happens on the first add, and again on the next
                    // add after remove has released everything.
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    // Adding the same handler twice creates two sinks. The handler then runs twice
                    // per event, and it takes two removes to detach it.
                    _DMPSCEvents_SinkHelper sh = new _DMPSCEvents_SinkHelper();
                    int cookie = 0;

                    // If Advise throws, the helper never reaches the list, so nothing needs
                    // undoing. The cookie it returns is stored for Unadvise.
                    m_ConnectionPoint.Advise(sh, out cookie);
                    sh.m_dwCookie = cookie;
                    sh.m_OnConnectDelegate = value;

                    m_aEventSinkHelpers.Add(sh);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            // Removing a handler that was never added, or removing before any add (while the list
            // is null), changes nothing. Delegate.Equals matches on target and method, so an
            // equivalent delegate built anew also matches.
            remove
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_aEventSinkHelpers != null)
                    {
                        int index;
                        // The count is read once before the loop. This is safe because the loop
                        // breaks right after RemoveAt, so it never indexes the shrunken list.
                        int count = m_aEventSinkHelpers.Count;
                        for (index = 0; index < count; ++index)
                        {
                            _DMPSCEvents_SinkHelper sh = (_DMPSCEvents_SinkHelper)m_aEventSinkHelpers[index];
                            if (sh.m_OnConnectDelegate != null)
                            {
                                if (sh.m_OnConnectDelegate.Equals(value))
                                {
                                    // The entry is removed from the list before Unadvise is
                                    // called. If Unadvise throws, the sink is already gone from
                                    // the list.
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sh.m_dwCookie);
                                    // count is the size before removal, so a value of 1 or less
                                    // means the list is now empty. Example: add two handlers, so
                                    // count is 2. Removing the first leaves the connection point
                                    // live. Removing the second sees count 1, releases the
                                    // connection point and nulls both fields, so the next add runs
                                    // Init again.
                                    if (count <= 1)
                                    {
                                        // Decrements the runtime wrapper's reference count on the
                                        // connection point before the field is cleared.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    // Stops after the first match, so each remove detaches at most
                                    // one sink.
                                    break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Same add and remove steps as OnConnect, using m_OnCloseDelegate. Its sinks share the
        /// list and connection point with the other five events.
        /// </summary>
        public event _DMPSCEvents_OnCloseEventHandler OnClose
        {
            add
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _DMPSCEvents_SinkHelper sh = new _DMPSCEvents_SinkHelper();
                    int cookie = 0;

                    m_ConnectionPoint.Advise(sh, out cookie);
                    sh.m_dwCookie = cookie;
                    sh.m_OnCloseDelegate = value;

                    m_aEventSinkHelpers.Add(sh);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_aEventSinkHelpers != null)
                    {
                        int index;
                        int count = m_aEventSinkHelpers.Count;
                        for (index = 0; index < count; ++index)
                        {
                            _DMPSCEvents_SinkHelper sh = (_DMPSCEvents_SinkHelper)m_aEventSinkHelpers[index];
                            if (sh.m_OnCloseDelegate != null)
                            {
                                if (sh.m_OnCloseDelegate.Equals(value))
                                {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    // Unadvise uses the cookie stored when this sink was added, so
                                    // other sinks stay connected.
                                    m_ConnectionPoint.Unadvise(sh.m_dwCookie);
                                    if (count <= 1)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Same steps as OnConnect, using m_OnBroadcastDelegate for handlers that receive a
        /// SymbolItem.
        /// </summary>
        public event _DMPSCEvents_OnBroadcastEventHandler OnBroadcast
        {
            add
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _DMPSCEvents_SinkHelper sh = new _DMPSCEvents_SinkHelper();
                    int cookie = 0;

                    m_ConnectionPoint.Advise(sh, out cookie);
                    sh.m_dwCookie = cookie;
                    sh.m_OnBroadcastDelegate = value;

                    m_aEventSinkHelpers.Add(sh);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_aEventSinkHelpers != null)
                    {
                        int index;
                        int count = m_aEventSinkHelpers.Count;
                        for (index = 0; index < count; ++index)
                        {
                            _DMPSCEvents_SinkHelper sh = (_DMPSCEvents_SinkHelper)m_aEventSinkHelpers[index];
                            if (sh.m_OnBroadcastDelegate != null)
                            {
                                if (sh.m_OnBroadcastDelegate.Equals(value))
                                {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sh.m_dwCookie);
                                    // The last removal of any event type releases the shared
                                    // connection point, because the count covers sinks of all six
                                    // events.
                                    if (count <= 1)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Same steps as OnConnect, using m_OnResponseDelegate for handlers that receive a
        /// ResponseItem.
        /// </summary>
        public event _DMPSCEvents_OnResponseEventHandler OnResponse
        {
            add
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _DMPSCEvents_SinkHelper sh = new _DMPSCEvents_SinkHelper();
                    int cookie = 0;

                    m_ConnectionPoint.Advise(sh, out cookie);
                    sh.m_dwCookie = cookie;
                    sh.m_OnResponseDelegate = value;

                    m_aEventSinkHelpers.Add(sh);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_aEventSinkHelpers != null)
                    {
                        int index;
                        int count = m_aEventSinkHelpers.Count;
                        for (index = 0; index < count; ++index)
                        {
                            _DMPSCEvents_SinkHelper sh = (_DMPSCEvents_SinkHelper)m_aEventSinkHelpers[index];
                            if (sh.m_OnResponseDelegate != null)
                            {
                                if (sh.m_OnResponseDelegate.Equals(value))
                                {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sh.m_dwCookie);
                                    if (count <= 1)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Same steps as OnConnect, using m_OnSysMessageDelegate for handlers that receive a
        /// SysMessageItem.
        /// </summary>
        public event _DMPSCEvents_OnSysMessageEventHandler OnSysMessage
        {
            add
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _DMPSCEvents_SinkHelper sh = new _DMPSCEvents_SinkHelper();
                    int cookie = 0;

                    m_ConnectionPoint.Advise(sh, out cookie);
                    sh.m_dwCookie = cookie;
                    sh.m_OnSysMessageDelegate = value;

                    m_aEventSinkHelpers.Add(sh);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_aEventSinkHelpers != null)
                    {
                        int index;
                        int count = m_aEventSinkHelpers.Count;
                        for (index = 0; index < count; ++index)
                        {
                            _DMPSCEvents_SinkHelper sh = (_DMPSCEvents_SinkHelper)m_aEventSinkHelpers[index];
                            if (sh.m_OnSysMessageDelegate != null)
                            {
                                if (sh.m_OnSysMessageDelegate.Equals(value))
                                {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sh.m_dwCookie);
                                    if (count <= 1)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// Same steps as OnConnect, using m_OnHandShakeDelegate.
        /// </summary>
        public event _DMPSCEvents_OnHandShakeEventHandler OnHandShake
        {
            add
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_ConnectionPoint == null)
                    {
                        Init();
                    }
                    _DMPSCEvents_SinkHelper sh = new _DMPSCEvents_SinkHelper();
                    int cookie = 0;

                    m_ConnectionPoint.Advise(sh, out cookie);
                    sh.m_dwCookie = cookie;
                    sh.m_OnHandShakeDelegate = value;

                    m_aEventSinkHelpers.Add(sh);
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
            remove
            {
                System.Threading.Monitor.Enter(this);
                try
                {
                    if (m_aEventSinkHelpers != null)
                    {
                        int index;
                        int count = m_aEventSinkHelpers.Count;
                        for (index = 0; index < count; ++index)
                        {
                            _DMPSCEvents_SinkHelper sh = (_DMPSCEvents_SinkHelper)m_aEventSinkHelpers[index];
                            if (sh.m_OnHandShakeDelegate != null)
                            {
                                if (sh.m_OnHandShakeDelegate.Equals(value))
                                {
                                    m_aEventSinkHelpers.RemoveAt(index);
                                    m_ConnectionPoint.Unadvise(sh.m_dwCookie);
                                    if (count <= 1)
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                        m_ConnectionPoint = null;
                                        m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        /// <summary>
        /// The cast throws InvalidCastException if the object does not implement
        /// IConnectionPointContainer. Nothing is looked up until the first add.
        /// </summary>
        public _DMPSCEvents_EventProvider(object container)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }
        /// <summary>
        /// Dispose only calls GC.SuppressFinalize. Advised sinks and the held connection point
        /// remain until their handlers are removed.
        /// </summary>
        public void Dispose()
        {
            System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// This is an imported COM class: its extern members have no C# bodies, and the runtime
    /// forwards them to the control. ComSourceInterfaces names _DMPSCEvents as the event source,
    /// written as a list ended by two null characters.
    /// </summary>
    [ComImport, Guid("CBB57F68-7556-4592-9DD2-D400E5A0ED5E")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FLicensed | TypeLibTypeFlags.FControl)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("MPSCLib._DMPSCEvents\0\0")]
    public class MPSCClass : _DMPSC, MPSC, _DMPSCEvents_Event
    {
        /// <summary>
        /// The three arguments are marshalled as a VARIANT_BOOL, a 16-bit integer and a BSTR.
        /// </summary>
        [DispId(1)]
        public virtual extern void Subscribe([In] bool DoReference, [In] short SType, [In, MarshalAs(UnmanagedType.BStr)] string Symbol);
        /// <summary>
        /// Port is a short, so it holds only -32768 to 32767. A port such as 50000 has to be passed
        /// as unchecked((short)50000), which is -15536.
        /// </summary>
        [DispId(2)]
        public virtual extern bool ConnectAsync([In, MarshalAs(UnmanagedType.BStr)] string IP, [In] short Port);
        [DispId(3)]
        public virtual extern bool Close();
        [DispId(4)]
        public virtual extern void Publish([In, MarshalAs(UnmanagedType.Interface)] SymbolItem Symbol);
        /// <summary>
        /// Because InputData is marked UnmanagedType.Struct, it travels as a VARIANT, so any value
        /// the control accepts in a VARIANT can be passed.
        /// </summary>
        [DispId(5)]
        public virtual extern bool RequestAsync([In, MarshalAs(UnmanagedType.BStr)] string Service, [In] int RequestID, [In, MarshalAs(UnmanagedType.Struct)] object InputData);
        [DispId(6)]
        public virtual extern bool IsConnect();
        /// <summary>
        /// Unlike ConnectAsync, this variant also takes an int Timeout.
        /// </summary>
        [DispId(7)]
        public virtual extern bool Connect([In, MarshalAs(UnmanagedType.BStr)] string IP, [In] short Port, [In] int Timeout);
        /// <summary>
        /// The reply comes back as a ResponseItem dispatch interface. Its members are not declared,
        /// so reading it takes late binding.
        /// </summary>
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ResponseItem Request([In, MarshalAs(UnmanagedType.BStr)] string Service, [In] int RequestID, [In, MarshalAs(UnmanagedType.Struct)] object InputData, [In] int Timeout);
        [DispId(-552)]
        public virtual extern void AboutBox();
        /// <summary>
        /// The events are extern as well. Adding and removing handlers goes through
        /// _DMPSCEvents_Event to _DMPSCEvents_EventProvider, not to the control directly.
        /// </summary>
        public virtual extern event _DMPSCEvents_OnConnectEventHandler OnConnect;
        public virtual extern event _DMPSCEvents_OnCloseEventHandler OnClose;
        public virtual extern event _DMPSCEvents_OnBroadcastEventHandler OnBroadcast;
        public virtual extern event _DMPSCEvents_OnResponseEventHandler OnResponse;
        public virtual extern event _DMPSCEvents_OnSysMessageEventHandler OnSysMessage;
        public virtual extern event _DMPSCEvents_OnHandShakeEventHandler OnHandShake;
    }

    /// <summary>
    /// The coclass interface: the default interface with the event interface.
    /// </summary>
    [ComImport, Guid("3298DA50-36A1-4522-A409-D75DA7D2FD20"), CoClass(typeof(MPSCClass))]
    public interface MPSC : _DMPSC, _DMPSCEvents_Event
    {
    }

    /// <summary>
    /// The .NET events of the control, added and removed through _DMPSCEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(_DMPSCEvents), typeof(_DMPSCEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _DMPSCEvents_Event
    {
        /// <summary>
        /// Each event here mirrors the _DMPSCEvents method of the same name and signature. The
        /// provider implements the accessors.
        /// </summary>
        event _DMPSCEvents_OnConnectEventHandler OnConnect;
        event _DMPSCEvents_OnCloseEventHandler OnClose;
        event _DMPSCEvents_OnBroadcastEventHandler OnBroadcast;
        event _DMPSCEvents_OnResponseEventHandler OnResponse;
        event _DMPSCEvents_OnSysMessageEventHandler OnSysMessage;
        event _DMPSCEvents_OnHandShakeEventHandler OnHandShake;
    }

    /// <summary>
    /// The item objects the control passes to its events and takes in Publish; nothing here calls
    /// their members.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface SymbolItem
    {
    }

    /// <summary>
    /// ResponseItem is returned by Request and passed to OnResponse handlers. It declares no
    /// members, so its data is reachable only through IDispatch late binding.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ResponseItem
    {
    }

    /// <summary>
    /// Passed only to OnSysMessage handlers. Like the other item interfaces, it declares no
    /// members.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface SysMessageItem
    {
    }

    /// <summary>
    /// This dispatch interface carries the same Guid as MPSC, which extends it. Calls go through
    /// IDispatch::Invoke by DispId, so the DispId values, not the declaration order, decide which
    /// control method runs.
    /// </summary>
    [ComImport, Guid("3298DA50-36A1-4522-A409-D75DA7D2FD20"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _DMPSC
    {
        /// <summary>
        /// DispIds 1 through 8 match those on the same members of MPSCClass, since both dispatch to
        /// the same control.
        /// </summary>
        [DispId(1)]
        void Subscribe([In] bool DoReference, [In] short SType, [In, MarshalAs(UnmanagedType.BStr)] string Symbol);
        [DispId(2)]
        bool ConnectAsync([In, MarshalAs(UnmanagedType.BStr)] string IP, [In] short Port);
        [DispId(3)]
        bool Close();
        [DispId(4)]
        void Publish([In, MarshalAs(UnmanagedType.Interface)] SymbolItem Symbol);
        [DispId(5)]
        bool RequestAsync([In, MarshalAs(UnmanagedType.BStr)] string Service, [In] int RequestID, [In, MarshalAs(UnmanagedType.Struct)] object InputData);
        [DispId(6)]
        bool IsConnect();
        [DispId(7)]
        bool Connect([In, MarshalAs(UnmanagedType.BStr)] string IP, [In] short Port, [In] int Timeout);
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ResponseItem Request([In, MarshalAs(UnmanagedType.BStr)] string Service, [In] int RequestID, [In, MarshalAs(UnmanagedType.Struct)] object InputData, [In] int Timeout);
        [DispId(-552)]
        void AboutBox();
    }

    /// <summary>
    /// The control's outgoing event interface. The control calls these DispIds on every advised
    /// sink. _DMPSCEvents_SinkHelper implements it, so the interface's DispIds route each call to
    /// the helper method of the same name.
    /// </summary>
    [ComImport, Guid("A52B5BDD-BB10-4ACE-B09D-C808E8E9EF47"), TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DMPSCEvents
    {

        [DispId(1)]
        void OnConnect();

        [DispId(2)]
        void OnClose();

        /// <summary>
        /// The control passes its SymbolItem as an interface pointer, and the helper hands it to
        /// the broadcast delegate unchanged.
        /// </summary>
        [DispId(3)]
        void OnBroadcast([MarshalAs(UnmanagedType.Interface), In] SymbolItem Symbol);

        [DispId(4)]
        void OnResponse([MarshalAs(UnmanagedType.Interface), In] ResponseItem Response);

        [DispId(5)]
        void OnSysMessage([MarshalAs(UnmanagedType.Interface), In] SysMessageItem SysMessage);

        /// <summary>
        /// Takes no arguments, like OnConnect and OnClose.
        /// </summary>
        [DispId(6)]
        void OnHandShake();
    }

    /// <summary>
    /// ComVisible(false) keeps these delegates out of COM exposure. Their signatures mirror the
    /// _DMPSCEvents methods, so the sink helper passes arguments straight through.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DMPSCEvents_OnBroadcastEventHandler([MarshalAs(UnmanagedType.Interface), In] SymbolItem Symbol);

    [ComVisible(false)]
    public delegate void _DMPSCEvents_OnCloseEventHandler();

    [ComVisible(false)]
    public delegate void _DMPSCEvents_OnConnectEventHandler();

    [ComVisible(false)]
    public delegate void _DMPSCEvents_OnHandShakeEventHandler();

    [ComVisible(false)]
    public delegate void _DMPSCEvents_OnResponseEventHandler([MarshalAs(UnmanagedType.Interface), In] ResponseItem Response);

    /// <summary>
    /// Used by OnSysMessage. Its parameter keeps the Interface marshalling of the matching event
    /// method.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DMPSCEvents_OnSysMessageEventHandler([MarshalAs(UnmanagedType.Interface), In] SysMessageItem SysMessage);
}
