using System;
using System.Text;

namespace Cube.Client.MPSNet
{
    /// <summary>
    /// 資料物件基礎類別: 資料與其編碼
    /// </summary>
    public abstract class MPSDataObjBase
    {
        protected MPSDataObjBase(Encoding Encoder, string DataString)
            : this(Encoder, Encoder.GetBytes(DataString))
        {
        }

        protected MPSDataObjBase(Encoding Encoder, byte[] Data)
        {
            if (Encoder == null) throw new ArgumentNullException("Encoder");
            this.Encoder = Encoder;
            this.Data = Data ?? new byte[0];
        }

        /// <summary>
        /// 編碼實體
        /// </summary>
        public Encoding Encoder { get; private set; }

        /// <summary>
        /// 資料
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// 資料轉成字串
        /// </summary>
        public string DataString
        {
            get { return Encoder.GetString(Data); }
        }
    }
}
