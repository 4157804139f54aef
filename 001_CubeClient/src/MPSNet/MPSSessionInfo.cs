namespace Cube.Client.MPSNet
{
    /// <summary>
    /// 連線期間的收送統計 (每次連線重新計算)
    /// </summary>
    public sealed class MPSSessionInfo
    {
        public uint SubscribeSize;
        public uint SubscribeCount;
        public uint PublishSize;
        public uint PublishCount;
        public uint RequestSize;
        public uint RequestCount;
        public uint ResponseSize;
        public uint ResponseCount;
        public uint BroadcastSize;
        public uint BroadcastCount;
    }
}
