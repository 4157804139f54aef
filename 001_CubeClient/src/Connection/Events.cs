using System;

namespace Cube.Client.Connection
{
    public delegate void ConnectStateEvent(object sender, ConnectStateEventArgs e);
    public delegate void SysMessageEvent(object sender, SysMessageEventArgs e);
    public delegate void BroadcastEvent(object sender, BroadcastEventArgs e);
    public delegate void ConnectionEvent(object sender, ConnectionEventArgs e);
    /// <summary>
    /// 訂閱資料到達時的回呼
    /// </summary>
    public delegate void SubscribeCallback(ConnectionBase sender, BroadcastItem Item);
    /// <summary>
    /// 非同步查詢回應到達時的回呼
    /// </summary>
    public delegate void ResponseCallback(ConnectionBase sender, ResponseItem Item);

    /// <summary>
    /// 系統訊息
    /// </summary>
    public sealed class SysMessageEventArgs : EventArgs
    {
        public SysMessageEventArgs(uint MessageID, string Message)
        {
            this.MessageID = MessageID;
            this.Message = Message;
        }

        public uint MessageID { get; private set; }

        public string Message { get; private set; }
    }

    /// <summary>
    /// 推送資料
    /// </summary>
    public sealed class BroadcastEventArgs : EventArgs
    {
        public BroadcastEventArgs(BroadcastItem Item)
        {
            this.Item = Item;
        }

        public BroadcastItem Item { get; private set; }
    }

    /// <summary>
    /// 加入或離開的連線
    /// </summary>
    public sealed class ConnectionEventArgs : EventArgs
    {
        public ConnectionEventArgs(ConnectionBase Connection)
        {
            this.Connection = Connection;
        }

        public ConnectionBase Connection { get; private set; }
    }
}
