namespace Cube.Client.MPSNet
{
    /// <summary>
    /// 以介面接收 MPSClient 事件的呼叫端
    /// </summary>
    public interface IMPSCEvent
    {
        void onConnected();
        void onClosed(MPSClosedEventArgs e);
        void onBroadcast(MPSBroadcastEventArgs e);
        void onResponse(MPSResponseEventArgs e);
        void onSysMessage(MPSSysMessageEventArgs e);
    }

    public delegate void MPSClosedEventHandler(object sender, MPSClosedEventArgs e);
    public delegate void MPSBroadcastEventHandler(object sender, MPSBroadcastEventArgs e);
    public delegate void MPSResponseEventHandler(object sender, MPSResponseEventArgs e);
    public delegate void MPSSysMessageEventHandler(object sender, MPSSysMessageEventArgs e);
}
