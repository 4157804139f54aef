/*
 * Data item tagged with a symbol. It pairs a required, non-empty Symbol and an SType with a
 * payload given as text or bytes, and passes the payload and encoding to MPSDataObjBase.
 */
using System;
using System.Text;

namespace Cube.Client.MPSNet
{
    /// <summary>
    /// Symbol 資料
    /// </summary>
    public sealed class MPSSymbolItem : MPSDataObjBase
    {
        public MPSSymbolItem(string Symbol, ushort SType, Encoding Encoder, string DataString)
            : base(Encoder, DataString)
        {
            // The base constructor has already run by this point, so an empty Symbol is rejected
            // only after the payload has reached MPSDataObjBase.
            if (string.IsNullOrEmpty(Symbol))
                throw new ArgumentNullException("Symbol", "必須要有內容");
            this.Symbol = Symbol;
            this.SType = SType;
        }

        public MPSSymbolItem(string Symbol, ushort SType, Encoding Encoder, byte[] Data)
            : base(Encoder, Data)
        {
            if (string.IsNullOrEmpty(Symbol))
                throw new ArgumentNullException("Symbol", "必須要有內容");
            this.Symbol = Symbol;
            this.SType = SType;
        }

        /// <summary>
        /// Uses Encoding.Default, the same default that ConnectionBase.Encode starts with.
        /// </summary>
        public MPSSymbolItem(string Symbol, ushort SType, byte[] Data)
            : this(Symbol, SType, Encoding.Default, Data)
        {
        }

        public ushort SType { get; private set; }

        public string Symbol { get; private set; }
    }
}
