using System.Text;

namespace Cube.Client.MPSNet
{
    /// <summary>
    /// 查詢回應資料: 成功時 Data 為回應內容, 失敗時 State 為伺服端的結果碼, ErrorMessage 為錯誤訊息
    /// </summary>
    public sealed class MPSResponseItem : MPSDataObjBase
    {
        internal MPSResponseItem(uint RequestID, Encoding Encoder, byte[] Data)
            : base(Encoder, Data)
        {
            this.RequestID = RequestID;
            IsSuccess = true;
        }

        internal MPSResponseItem(byte Result, uint RequestID, Encoding Encoder, string ErrorMessage)
            : base(Encoder, ErrorMessage)
        {
            this.RequestID = RequestID;
            State = Result;
            this.ErrorMessage = ErrorMessage;
        }

        public uint RequestID { get; private set; }

        public bool IsSuccess { get; private set; }

        /// <summary>
        /// 伺服端回應的結果碼 (0 為成功)
        /// </summary>
        public byte State { get; private set; }

        public string ErrorMessage { get; private set; }
    }
}
