/*
 * The concrete connection that ConnectionBase describes: one MPSClient, connecting to CurrentServer
 * and going on to the next of Servers when a connect fails (nextServerPosition). Subscriptions are
 * kept and sent again after every (re)connect; async requests are matched to their callbacks by
 * request ID. With AutoReconnect it connects again ReconnectDelay seconds after a loss.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

using Cube.Client.MPSNet;

namespace Cube.Client.Connection
{
    /// <summary>
    /// 以 MPSClient 連到企業總匯的連線物件
    /// </summary>
    public class MPSConnection : ConnectionBase
    {
        private readonly MPSClient _Client = new MPSClient();
        private readonly Dictionary<string, List<SubscribeCallback>> _Subscribes = new Dictionary<string, List<SubscribeCallback>>();
        private readonly Dictionary<uint, KeyValuePair<object, ResponseCallback>> _Pending = new Dictionary<uint, KeyValuePair<object, ResponseCallback>>();
        private readonly Timer _Reconnect;
        private int _RequestID = 0;
        private volatile bool _UserClose = false;

        public MPSConnection(string Name, Account Account, IPEndPoint[] Servers, ulong Service)
            : base(Name, Account, Servers, Service)
        {
            _Reconnect = new Timer(delegate { if (!_UserClose && State == ConnectState.Close) Connect(); }, null, -1, -1);
            _Client.Connected += Client_Connected;
            _Client.Closed += Client_Closed;
            _Client.Broadcast += Client_Broadcast;
            _Client.Response += Client_Response;
            _Client.SysMessage += Client_SysMessage;
            State = ConnectState.Close;
        }

        /// <summary>
        /// 底層的 MPSClient
        /// </summary>
        public MPSClient Client => _Client;

        public override object InvokeControl
        {
            get { return _Client.InvokeControl; }
            set { _Client.InvokeControl = value; }
        }

        public override void Connect()
        {
            IPEndPoint server = CurrentServer;
            _UserClose = false;
            SetState(ConnectState.Connecting, server.ToString());
            _Client.Timeout = Timeout;
            _Client.ConnectAsync(server.Address.ToString(), server.Port);
        }

        public override void Close()
        {
            _UserClose = true;
            _Reconnect.Change(-1, -1);
            if (_Client.IsConnect)
                _Client.Close();
            SetState(ConnectState.Close, MPSCloseState.UserClose.ToString());
        }

        private static string Key(string Symbol, ushort SType)
        {
            return SType + "|" + Symbol;
        }

        public override void Subscribe(string Symbol, ushort SType, SubscribeCallback Callback)
        {
            bool first;
            lock (_Subscribes)
            {
                List<SubscribeCallback> list;
                first = !_Subscribes.TryGetValue(Key(Symbol, SType), out list);
                if (first)
                    _Subscribes.Add(Key(Symbol, SType), list = new List<SubscribeCallback>());
                if (Callback != null)
                    list.Add(Callback);
            }
            if (first && IsReady)
                _Client.Subscribe(true, SType, Symbol);
        }

        public override void Unsubscribe(string Symbol, ushort SType, SubscribeCallback Callback)
        {
            bool last = false;
            lock (_Subscribes)
            {
                List<SubscribeCallback> list;
                if (_Subscribes.TryGetValue(Key(Symbol, SType), out list))
                {
                    list.Remove(Callback);
                    last = list.Count == 0;
                    if (last)
                        _Subscribes.Remove(Key(Symbol, SType));
                }
            }
            if (last && IsReady)
                _Client.Subscribe(false, SType, Symbol);
        }

        public override void Publish(string Symbol, ushort SType, byte[] Data)
        {
            if (!IsReady) throw new NotConnectException();
            _Client.Publish(new MPSSymbolItem(Symbol, SType, Encode, Data));
        }

        public override void Request(string Program, object Input, object StateObject, ResponseCallback Callback)
        {
            if (!IsReady) throw new NotConnectException();
            uint id = (uint)Interlocked.Increment(ref _RequestID);
            lock (_Pending)
                _Pending[id] = new KeyValuePair<object, ResponseCallback>(StateObject, Callback);
            _Client.Request(Program, id, Input);
        }

        /// <summary>
        /// 逾時傳回 null
        /// </summary>
        public override ResponseItem Request(string Program, object Input, int millisecondsTimeout)
        {
            if (!IsReady) throw new NotConnectException();
            MPSResponseItem item = _Client.Request(Program, (uint)Interlocked.Increment(ref _RequestID), Input, millisecondsTimeout);
            return item == null ? null : new ResponseItem(item, null);
        }

        private void Client_Connected(object sender, EventArgs e)
        {
            List<MPSSubscribeItem> items = new List<MPSSubscribeItem>();
            lock (_Subscribes)
            {
                foreach (string key in _Subscribes.Keys)
                {
                    int bar = key.IndexOf('|');
                    items.Add(new MPSSubscribeItem(true, ushort.Parse(key.Substring(0, bar)), key.Substring(bar + 1)));
                }
            }
            for (int i = 0; i < items.Count; i += 255)
                _Client.Subscribe(items.GetRange(i, Math.Min(255, items.Count - i)).ToArray());
            SetState(ConnectState.ConnectComplete, CurrentServer.ToString());
        }

        private void Client_Closed(object sender, MPSClosedEventArgs e)
        {
            if (e.State == MPSCloseState.UserClose || _UserClose)
            {
                SetState(ConnectState.Close, e.State.ToString());
                return;
            }
            // a failed connect goes on to the next server; after the last one the list starts over
            bool next = e.State != MPSCloseState.Offline && nextServerPosition();
            SetState(ConnectState.Close, e.State.ToString());
            if (next)
                _Reconnect.Change(100, -1);
            else if (AutoReconnect)
                _Reconnect.Change(ReconnectDelay * 1000, -1);
        }

        private void Client_Broadcast(object sender, MPSBroadcastEventArgs e)
        {
            BroadcastItem item = new BroadcastItem(e.SymbolItem);
            RaiseBroadcast(item);
            SubscribeCallback[] callbacks = null;
            lock (_Subscribes)
            {
                List<SubscribeCallback> list;
                if (_Subscribes.TryGetValue(Key(item.Symbol, item.SType), out list))
                    callbacks = list.ToArray();
            }
            if (callbacks != null)
                foreach (SubscribeCallback cb in callbacks)
                    cb(this, item);
        }

        private void Client_Response(object sender, MPSResponseEventArgs e)
        {
            KeyValuePair<object, ResponseCallback> pending;
            lock (_Pending)
            {
                if (!_Pending.TryGetValue(e.ResponseItem.RequestID, out pending))
                    return;
                _Pending.Remove(e.ResponseItem.RequestID);
            }
            if (pending.Value != null)
                pending.Value(this, new ResponseItem(e.ResponseItem, pending.Key));
        }

        private void Client_SysMessage(object sender, MPSSysMessageEventArgs e)
        {
            RaiseSysMessage(new SysMessageEventArgs(e.SysMessageItem.MessageID, e.SysMessageItem.DataString));
        }
    }
}
