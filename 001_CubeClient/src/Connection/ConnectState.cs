namespace Cube.Client.Connection
{
    /// <summary>
    /// 連線狀態
    /// </summary>
    public enum ConnectState
    {
        None,
        Close,
        Connecting,
        ConnectComplete,
    }
}
