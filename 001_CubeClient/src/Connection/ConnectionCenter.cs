/*
 * Groups named ConnectionBase objects, passes their state and system-message events on through its
 * own events, and routes requests, subscriptions and publishes to the first connection whose
 * Service bits cover the requested service. Add subscribes to the connection's events, gives it
 * the center's invoke control and then raises Join; Remove reverses those steps and raises Leave.
 * Every lookup scans the list in insertion order, so when several connections cover a service, the
 * earliest one added wins. The connection list is used without locks; only the event fields are
 * updated with Interlocked.
 */
using System;
using System.Collections.Generic;

using Cube.Client.MPSNet;

namespace Cube.Client.Connection
{
    /// <summary>
    /// 連線連線集合中心
    /// </summary>
    public sealed class ConnectionCenter : MPSUIInvokeBase
    {

        #region "狀態改變事件"

        /// <summary>
        /// Backing delegate for StateChange. Each add or remove replaces it with a new delegate
        /// instead of changing it, so a reader holding an older value still sees a complete
        /// invocation list.
        /// </summary>
        private ConnectStateEvent _StateChange;
        /// <summary>
        /// 狀態改變事件
        /// </summary>
        public event ConnectStateEvent StateChange
        {
            add
            {
                ConnectStateEvent before;
                ConnectStateEvent after;

                // Compare-and-swap loop: it builds the combined delegate from a snapshot and
                // stores it only if the field still equals that snapshot. If another thread
                // changed the field in the meantime, the loop retries, so neither subscription is
                // lost.
                do
                {
                    before = _StateChange;
                    after = (ConnectStateEvent)Delegate.Combine(before, value);
                } while (System.Threading.Interlocked.CompareExchange(ref _StateChange, after, before) != before);

            }
            remove
            {
                ConnectStateEvent before;
                ConnectStateEvent after;

                // Same retry loop as add; removing a handler that was never added leaves the
                // delegate unchanged.
                do
                {
                    before = _StateChange;
                    after = (ConnectStateEvent)Delegate.Remove(before, value);
                } while (System.Threading.Interlocked.CompareExchange(ref _StateChange, after, before) != before);
            }
        }

        #endregion

        #region "處理訊訊完畢事件"

        /// <summary>
        /// Backing delegate for SysMessage, updated with the same lock-free add/remove loop as
        /// StateChange.
        /// </summary>
        private SysMessageEvent _SysMessage;
        /// <summary>
        /// 處理訊息完畢事件
        /// </summary>
        public event SysMessageEvent SysMessage
        {
            add
            {
                SysMessageEvent before;
                SysMessageEvent after;

                do
                {
                    before = _SysMessage;
                    after = (SysMessageEvent)Delegate.Combine(before, value);
                } while (System.Threading.Interlocked.CompareExchange(ref _SysMessage, after, before) != before);

            }
            remove
            {
                SysMessageEvent before;
                SysMessageEvent after;

                do
                {
                    before = _SysMessage;
                    after = (SysMessageEvent)Delegate.Remove(before, value);
                } while (System.Threading.Interlocked.CompareExchange(ref _SysMessage, after, before) != before);

            }
        }

        #endregion

        #region "加入新連線事件處理"

        /// <summary>
        /// Backing delegate for Join, updated with the same lock-free loop; it is raised by Add.
        /// </summary>
        private ConnectionEvent _Join;
        /// <summary>
        /// 加入新連線事件處理
        /// </summary>
        public event ConnectionEvent Join
        {
            add
            {
                ConnectionEvent before;
                ConnectionEvent after;

                do
                {
                    before = _Join;
                    after = (ConnectionEvent)Delegate.Combine(before, value);
                } while (System.Threading.Interlocked.CompareExchange(ref _Join, after, before) != before);

            }
            remove
            {
                ConnectionEvent before;
                ConnectionEvent after;

                do
                {
                    before = _Join;
                    after = (ConnectionEvent)Delegate.Remove(before, value);
                } while (System.Threading.Interlocked.CompareExchange(ref _Join, after, before) != before);

            }
        }

        #endregion

        #region "離開新連線事件處理"

        /// <summary>
        /// Backing delegate for Leave, updated with the same lock-free loop; it is raised by
        /// Remove.
        /// </summary>
        private ConnectionEvent _Leave;
        /// <summary>
        /// 離開新連線事件處理
        /// </summary>
        public event ConnectionEvent Leave
        {
            add
            {
                ConnectionEvent before;
                ConnectionEvent after;

                do
                {
                    before = _Leave;
                    after = (ConnectionEvent)Delegate.Combine(before, value);
                } while (System.Threading.Interlocked.CompareExchange(ref _Leave, after, before) != before);

            }
            remove
            {
                ConnectionEvent before;
                ConnectionEvent after;

                do
                {
                    before = _Leave;
                    after = (ConnectionEvent)Delegate.Remove(before, value);
                } while (System.Threading.Interlocked.CompareExchange(ref _Leave, after, before) != before);

            }
        }

        #endregion

        /// <summary>
        /// 全域連線中心集合
        /// key 區分大小寫
        /// </summary>
        public static Dictionary<string, ConnectionCenter> GlobalCC = new Dictionary<string, ConnectionCenter>();

        /// <summary>
        /// Connections in the order they were added. Every service lookup scans from the start, so
        /// this order decides which connection serves a service bit held by more than one
        /// connection.
        /// </summary>
        List<ConnectionBase> _Servers = new List<ConnectionBase>();

        /// <summary>
        /// 連線基底集合
        /// </summary>
        public ConnectionBase[] Servers => _Servers.ToArray();

        /// <summary>
        /// 判斷
        /// </summary>
        public bool IsReady
        {
            get
            {
                // With no connections, ReadyCount 0 equals Count 0, so IsReady is true.
                if (ReadyCount == _Servers.Count)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        ///  連線成功的數量
        /// </summary>
        public int ReadyCount
        {
            get
            {
                // Scans every connection on each read; nothing is cached.
                int i = 0;
                foreach (ConnectionBase cb in _Servers)
                    if (cb.IsReady)
                        i++;
                return i;
            }
        }

        /// <summary>
        /// 加入連線
        /// </summary>
        public void Add(ConnectionBase Connection)
        {
            // Names are compared with ==, which is ordinal and case-sensitive. The duplicate check
            // runs before any change, so a rejected connection is left untouched.
            if (Exist(Connection.Name))
                throw new InvalidOperationException("不可加入重覆名稱的連線物件");
            _Servers.Add(Connection);
            // These subscriptions are what make the center's own StateChange and SysMessage fire
            // for this connection; Remove must unsubscribe the same handlers.
            Connection.StateChange += Connection_StateChange;
            Connection.SysMessage += Connection_SysMessage;
            // A connection that already has an invoke control keeps it; the center's control is
            // given only when the connection has none and the center has one.
            if (Connection.InvokeControl == null && InvokeControlExist)
            {
                Connection.InvokeControl = InvokeControl;
            }
                
                // Join fires after the connection is in the list and its events are hooked, so
                // handlers can already find it through GetServer.
                if (_Join != null) _Join(this, new ConnectionEventArgs(Connection));
        }

        /// <summary>
        /// 移除系統
        /// </summary>
        public void Remove(ConnectionBase Connection)
        {
            // List.Remove returns false for a connection that is not in the list, but the steps
            // below still run, including raising Leave.
            _Servers.Remove(Connection);
            Connection.StateChange -= Connection_StateChange;
            Connection.SysMessage -= Connection_SysMessage;
            // Clears only the invoke control that matches the center's own; a different control
            // the connection holds is left in place.
            if (object.ReferenceEquals(Connection.InvokeControl, InvokeControl))
                Connection.InvokeControl = null;
            if (_Leave != null) _Leave(this, new ConnectionEventArgs(Connection));
        }

        /// <summary>
        /// 移除系統
        /// </summary>
        public void Remove(string Name)
        {
            // Iterates over a copy because Remove(ConnectionBase) changes _Servers, and changing a
            // List during a foreach over it throws InvalidOperationException. Every connection
            // with this name is removed.
            foreach (ConnectionBase cb in _Servers.ToArray())
                if (cb.Name == Name)
                    Remove(cb);
        }

        /// <summary>
        /// 取得連線
        /// </summary>
        public ConnectionBase GetServer(string Name)
        {
            // Returns the first connection whose name matches, or null if none does.
            foreach (ConnectionBase cb in _Servers)
                if (cb.Name == Name)
                    return cb;
            return null;
        }

        /// <summary>
        /// 取得連線
        /// </summary>
        public ConnectionBase GetServer(int Index)
        {
            // The List indexer throws ArgumentOutOfRangeException for an index outside 0 to
            // Count-1.
            return _Servers[Index];
        }

        /// <summary>
        /// 判斷連線是否已存在
        /// </summary>
        public bool Exist(string Name)
        {
            foreach (ConnectionBase cb in _Servers)
                if (cb.Name == Name)
                    return true;
            return false;
        }

        /// <summary>
        /// 判斷服務項目是否存在
        /// </summary>
        public bool ExistService(ulong Service)
        {
            // A match needs every requested bit. With Service 0x05, a connection with 0x07 matches
            // (0x07 & 0x05 = 0x05) but one with 0x04 does not. Service 0 matches any connection,
            // so the result is true whenever the list is not empty.
            foreach (ConnectionBase cb in _Servers)
                if ((cb.Service & Service) == Service)
                    return true;
            return false;
        }

        /// <summary>
        /// 取回服務的項目　
        /// </summary>
        public ConnectionBase GetService(ulong Service, bool throwNoServiceConnect)
        {
            // Returns the first covering connection in insertion order. When none covers the bits,
            // it throws NoServiceConnectException or returns null, depending on
            // throwNoServiceConnect.
            foreach (ConnectionBase cb in _Servers)
                if ((cb.Service & Service) == Service)
                    return cb;
            if (throwNoServiceConnect)
                throw new NoServiceConnectException();
            return null;
        }

        /// <summary>
        /// 取回服務的項目　
        /// </summary>
        public ConnectionBase[] GetServices(ulong Service)
        {
            // Uses the same covering rule as ExistService but collects every match; no match gives
            // an empty array, not null.
            List<ConnectionBase> result = new List<ConnectionBase>();
            foreach (ConnectionBase cb in _Servers)
                if ((cb.Service & Service) == Service)
                    result.Add(cb);
            return result.ToArray();
        }

        /// <summary>
        /// 合併服務代碼
        /// </summary>
        public ulong ServiceMerge
        {
            get
            {
                // Bitwise OR of all Service values: 0x01 and 0x04 give 0x05, and an empty center
                // gives 0. The merged value can hold bits that no single connection covers
                // together, so ExistService(ServiceMerge) can be false in that example.
                ulong result = 0;
                foreach (ConnectionBase cb in _Servers)
                    result |= cb.Service;
                return result;
            }
        }

        /// <summary>
        /// 開始所以連線
        /// </summary>
        public int AllConnect()
        {
            int count = 0;
            // Only connections in the Close state get Connect. The return value counts connections
            // started, not ones that succeeded.
            foreach (ConnectionBase cb in _Servers)
                if (cb.State == ConnectState.Close)
                {
                    count++;
                    cb.Connect();
                }
            return count;
        }

        /// <summary>
        /// 關閉所有連線
        /// </summary>
        public int AllClose()
        {
            int count = 0;
            // Every connection not already in Close gets Close, including ones still connecting;
            // the count is how many were told to close.
            foreach (ConnectionBase cb in _Servers)
                if (cb.State != ConnectState.Close)
                {
                    count++;
                    cb.Close();
                }
            return count;
        }

        #region 請求

        /// <summary>
        /// 請求
        /// </summary>
        public void Request(ulong Service, string Program, object Input, object StateObject, ResponseCallback Callback)
        {
            // Passing true makes GetService throw NoServiceConnectException instead of returning
            // null when no connection covers Service. The same holds for every routing method
            // below.
            GetService(Service, true).Request(Program, Input, StateObject, Callback);
        }

        /// <summary>
        /// 請求
        /// </summary>
        public ResponseItem Request(ulong Service, string Program, object Input, int millisecondsTimeout)
        {
            return GetService(Service, true).Request(Program, Input, millisecondsTimeout);
        }

        #endregion

        #region 系統辦法

        /// <summary>
        /// 訂閱
        /// </summary>
        public void Subscribe(ulong Service, string Symbol, ushort SType, SubscribeCallback Callback)
        {
            GetService(Service, true).Subscribe(Symbol, SType, Callback);
        }

        /// <summary>
        /// 取消訂閱
        /// </summary>
        public void Unsubscribe(ulong Service, string Symbol, ushort SType, SubscribeCallback Callback)
        {
            GetService(Service, true).Unsubscribe(Symbol, SType, Callback);
        }

        /// <summary>
        /// 廣播
        /// </summary>
        public void Publish(ulong Service, string Symbol, ushort SType, string DataString)
        {
            GetService(Service, true).Publish(Symbol, SType, DataString);
        }

        /// <summary>
        /// 廣播
        /// </summary>
        public void Publish(ulong Service, string Symbol, ushort SType, byte[] Data)
        {
            GetService(Service, true).Publish(Symbol, SType, Data);
        }

        #endregion

        /// <summary>
        /// 狀態改變事件
        /// </summary>
        private void Connection_StateChange(object sender, ConnectStateEventArgs e)
        {
            // Re-raises the event with the connection as sender, not the center, so handlers can
            // tell which connection changed.
            if (_StateChange != null) _StateChange(sender, e);
        }

        /// <summary>
        /// 處理事件完畢事件
        /// </summary>
        private void Connection_SysMessage(object sender, SysMessageEventArgs e)
        {
            if (_SysMessage != null) _SysMessage(sender, e);
        }

        /// <summary>
        /// 用於執行 UI 同步操作的物件。    
        /// </summary>
        protected override void OnInvokeControlChanged()
        {
            // Overwrites every connection's invoke control, including one a connection set for
            // itself before Add.
            foreach (ConnectionBase cb in _Servers)
                cb.InvokeControl = InvokeControl;
        }

        /// <summary>
        /// 透過唯一 key 取回全域連線集合。
        /// </summary>
        /// <param name="key">key 區分大小寫</param>
        public ConnectionCenter GetConnectionCenter(string key)
        {
            ConnectionCenter cc;
            // Looks only in the static GlobalCC dictionary; an unknown key returns null instead of
            // throwing.
            if (GlobalCC.TryGetValue(key, out cc))
                return cc;
            return null;
        }

    }
}
