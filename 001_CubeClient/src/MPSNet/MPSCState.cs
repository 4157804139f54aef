namespace Cube.Client.MPSNet
{
    /// <summary>
    /// MPSClient 的連線狀態
    /// </summary>
    public enum MPSCState
    {
        Normal,
        Connecting,
        WaitHandshake,
        ConnectDone,
        Close,
        UserClose,
        ConnectFail,
    }

    /// <summary>
    /// 連線關閉的原因
    /// </summary>
    public enum MPSCloseState
    {
        Offline,
        UserClose,
        InvalidSession,
        ConnectingFail,
        Timout,
    }
}
