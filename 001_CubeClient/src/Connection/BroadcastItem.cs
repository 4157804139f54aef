using System.Text;

using Cube.Client.MPSNet;

namespace Cube.Client.Connection
{
    /// <summary>
    /// 推送項目
    /// </summary>
    public sealed class BroadcastItem
    {
        private MPSSymbolItem _SymbolItem;

        internal BroadcastItem(MPSSymbolItem SymbolItem)
        {
            _SymbolItem = SymbolItem;
        }
        /// <summary>
        /// 編碼實體
        /// </summary>
        public Encoding Encoder => _SymbolItem.Encoder;
        /// <summary>
        /// 取回資料庫
        /// </summary>
        public byte[] Data => _SymbolItem.Data;
        /// <summary>
        /// 取回分類
        /// </summary>
        public ushort SType => _SymbolItem.SType;
        /// <summary>
        /// 取回資料代碼
        /// </summary>
        public string Symbol => _SymbolItem.Symbol;
        /// <summary>
        /// 將資料代碼將轉換成字串
        /// </summary>
        public string DataString => _SymbolItem.DataString;
    }
}
