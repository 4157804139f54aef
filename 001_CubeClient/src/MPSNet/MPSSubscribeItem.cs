/*
 * Holds one subscribe or unsubscribe entry: a subscribe flag, a type code and a symbol that may
 * not be null or empty.
 */
using System;

namespace Cube.Client.MPSNet
{
    /// <summary>
    /// 訂閱項目
    /// </summary>
    public sealed class MPSSubscribeItem
    {
        public bool IsSubscribe;
        public ushort SType;

        private string _Symbol;

        public MPSSubscribeItem(bool IsSubscribe, ushort SType, string Symbol)
        {
            this.IsSubscribe = IsSubscribe;
            this.SType = SType;
            // The constructor assigns through the Symbol setter, so a null or empty symbol throws
            // ArgumentException before the item exists; IsSubscribe and SType are not checked.
            this.Symbol = Symbol;
        }

        /// <summary>
        /// 訊息代碼
        /// </summary>
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentException("訊息代碼必須有值", "Symbol");
                _Symbol = value;
            }
        }
    }
}
