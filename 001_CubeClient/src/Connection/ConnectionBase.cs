/*
 * Abstract base for connections to the message hub. It checks and holds the name, the account and
 * a nonzero service flag. It walks a rotating server list through CurrentServer and
 * nextServerPosition. It tracks the connection state and raises StateChange only when the state
 * actually changes. Subclasses implement Connect, Close, Subscribe, Unsubscribe, the byte Publish
 * and both Request forms, and report back to listeners through SetState, RaiseSysMessage and
 * RaiseBroadcast.
 */
using System;
using System.Text;
using System.Net;
using System.Threading;
using System.Collections.Concurrent;

namespace Cube.Client.Connection
{
    /// <summary>
    /// 企業總匯連線物件基礎類別, 所有要連到企業總匯的物件應該要繼承此類別
    /// </summary>
    public abstract class ConnectionBase
    {
        #region public fields
        /// <summary>
        /// Used by the string Publish overload when turning text into bytes; a change affects later
        /// calls only.
        /// </summary>
        public Encoding Encode = System.Text.Encoding.Default;
        public bool AutoReconnect = false;
        public int ReconnectDelay = 3;
        public int Timeout = 10000;
        #endregion
        #region public property
        /// <summary>
        /// 關於此連線的描述，可以填入系統代號或功能
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// 企業總匯帳號
        /// </summary>
        public Account Account { get; private set; }
        /// <summary>
        /// 連線服務旗號, 需要由 Server 端設定, 也可以由客戶端要求連線
        /// </summary>
        public ulong Service { get; private set; }

        /// <summary>
        /// Set directly by the constructor, bypassing the Servers setter; it may be null there, in
        /// which case CurrentServer throws until a list is assigned.
        /// </summary>
        private IPEndPoint[] _Servers = null;
        /// <summary>
        /// 連線的 IP/Port
        /// </summary>
        public IPEndPoint[] Servers {
            get {
                return _Servers;
            }
            // Resetting the position keeps the index inside the new array: without it, a position
            // of 4 left over from a five-server list would overrun a new two-entry array.
            set {
                _Servers = value;
                _CurrentServerPosition = 0;
            }
        }
        private int _CurrentServerPosition = 0;
        /// <summary>
        /// 目前連線的 IP/Port
        /// </summary>
        public IPEndPoint CurrentServer {
            get {
                // A null or empty list throws NotSupportedException rather than returning null, so
                // callers must assign at least one endpoint before connecting.
                if (_Servers == null || _Servers.Length == 0) 
                    throw new NotSupportedException("Servers 沒有可連線的 IP/Port 資訊");

                return _Servers[_CurrentServerPosition];
            }
        }
        /// <summary>
        /// Advances to the next endpoint and returns false when it wraps back to index 0, meaning
        /// every server has been tried once. With three servers at position 2: 3 &gt;= 3, so it
        /// resets to 0 and returns false.
        /// </summary>
        protected bool nextServerPosition()
        {
            _CurrentServerPosition++;
            if (_CurrentServerPosition >= _Servers.Length) {
                _CurrentServerPosition = 0;
                return false;
            }
            return true;
        }
        #endregion
        #region 連線狀態
        private ConnectState _State = ConnectState.None;
        /// <summary>
        /// 連線狀態
        /// </summary>
        public ConnectState State {
            get {
                return _State;
            }
            // Goes through SetState with a null message, so the same change-only rule applies.
            protected set {
                SetState(value, null);
            }
        }
        /// <summary>
        /// 設定狀態與訊息
        /// </summary>
        /// <param name="State"></param>
        /// <param name="Message"></param>
        protected void SetState(ConnectState State, string Message)
        {
            // Fires only on an actual transition. Setting the current state again, even with a new
            // message, raises no event and discards that message.
            if (_State != State) {
                _State = State;
                if (StateChange != null)
                    StateChange(this, new ConnectStateEventArgs(State, Message));
            }
        }
        /// <summary>
        /// 連線狀態改變時觸發
        /// </summary>
        public event ConnectStateEvent StateChange;
        #endregion

        #region 事件
        public event SysMessageEvent SysMessage;
        /// <summary>
        /// Handlers run synchronously on the thread that calls this; a handler that throws
        /// propagates into the caller.
        /// </summary>
        protected void RaiseSysMessage(SysMessageEventArgs e)
        {
            if (SysMessage != null) {
                SysMessage(this, e);
            }
        }

        public event BroadcastEvent Broadcast;
        /// <summary>
        /// Wraps the item in BroadcastEventArgs only when there is at least one subscriber.
        /// </summary>
        protected void RaiseBroadcast(BroadcastItem Item)
        {
            if (Broadcast != null)
                Broadcast(this, new BroadcastEventArgs(Item));
        }

        #endregion

        #region methods
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="Name">關於此連線的描述, 可以是功能或系統代號</param>
        /// <param name="Account">連線帳號, Null 將使用免帳號連線</param>
        /// <param name="Servers">要連接的 Servers</param>
        /// <param name="Service">要求的服務旗號</param>
        protected ConnectionBase(string Name, Account Account, IPEndPoint[] Servers, ulong Service)
        {
            // Name must be non-empty, Service must be nonzero, and Servers may be null.
            if (string.IsNullOrEmpty(Name))
                throw new ArgumentNullException("Name");
            this.Name = Name;

            // A null account is replaced with a default Account, so the Account property is never
            // null.
            if (Account == null)
                this.Account = new Account();
            else
                this.Account = Account;

            _Servers = Servers;

            // Zero is rejected because a connection must request at least one service flag.
            if (Service == 0)
                throw new ArgumentException("Service 必須要有服務旗號");
            this.Service = Service;
        }

        /// <summary>
        /// 開始連線
        /// </summary>
        public abstract void Connect();

        /// <summary>
        /// 關閉連線
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// 是否已經連線成功
        /// </summary>
        public virtual bool IsReady
        {
            get
            {
                // Only ConnectComplete counts as ready; any other state, including None, returns
                // false.
                if (_State == ConnectState.ConnectComplete)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// 訂閱指定 Symbol 資料
        /// </summary>
        /// <param name="Symbol"></param>
        /// <param name="SType"></param>
        /// <param name="Callback"></param>
        public abstract void Subscribe(string Symbol, ushort SType, SubscribeCallback Callback);
        /// <summary>
        /// 解除訂閱指定 Symbol 資料
        /// </summary>
        /// <param name="Symbol"></param>
        /// <param name="SType"></param>
        /// <param name="Callback"></param>
        public abstract void Unsubscribe(string Symbol, ushort SType, SubscribeCallback Callback);

        /// <summary>
        /// 發佈資料
        /// </summary>
        /// <param name="Symbol"></param>
        /// <param name="SType"></param>
        /// <param name="Data"></param>
        public abstract void Publish(string Symbol, ushort SType, byte[] Data);

        /// <summary>
        /// 發佈字串資料
        /// </summary>
        /// <param name="Symbol"></param>
        /// <param name="SType"></param>
        /// <param name="DataString"></param>
        public void Publish(string Symbol, ushort SType, string DataString)
        {
            // Encodes with the current Encode value, then delegates to the subclass's byte-array
            // Publish. A null DataString makes GetBytes throw ArgumentNullException.
            Publish(Symbol, SType, this.Encode.GetBytes(DataString));
        }

        /// <summary>
        /// 發送 Request 要求
        /// </summary>
        /// <param name="Program"></param>
        /// <param name="Input"></param>
        /// <param name="StateObject"></param>
        /// <param name="Callback"></param>
        public abstract void Request(string Program, object Input, object StateObject, ResponseCallback Callback);
        /// <summary>
        /// 發送 Request 要求, 並回傳執行結果
        /// </summary>
        /// <param name="Program"></param>
        /// <param name="Input"></param>
        /// <param name="millisecondsTimeout"></param>
        /// <returns></returns>
        public abstract ResponseItem Request(string Program, object Input, int millisecondsTimeout);

        /// <summary>
        /// 設定 Invoke 使用的控制項
        /// </summary>
        public virtual object InvokeControl {
            // The base getter always returns null and the setter discards the value; only an
            // overriding subclass stores a control.
            get { return null; }
            set { }
        }

        #endregion
    }
}
