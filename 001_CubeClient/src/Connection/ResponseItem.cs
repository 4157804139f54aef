using System.Text;

using Cube.Client.MPSNet;

namespace Cube.Client.Connection
{
    /// <summary>
    /// 查詢回應項目
    /// </summary>
    public sealed class ResponseItem
    {
        private MPSResponseItem _Item;

        internal ResponseItem(MPSResponseItem Item, object StateObject)
        {
            _Item = Item;
            this.StateObject = StateObject;
        }

        /// <summary>
        /// 呼叫端在非同步查詢時交付的物件
        /// </summary>
        public object StateObject { get; private set; }

        public bool IsSuccess => _Item.IsSuccess;

        public string ErrorMessage => _Item.ErrorMessage;

        public Encoding Encoder => _Item.Encoder;

        public byte[] Data => _Item.Data;

        public string DataString => _Item.DataString;
    }
}
