/*
 * System message record built only inside this assembly. It hands the encoding and raw bytes to
 * MPSDataObjBase and adds a read-only message ID.
 */
using System.Text;

namespace Cube.Client.MPSNet
{
    /// <summary>
    /// 系統訊息資料
    /// </summary>
    public sealed class MPSSysMessageItem : MPSDataObjBase
    {
        internal MPSSysMessageItem(uint MessageID, Encoding Encoder, byte[] Data)
            : base(Encoder, Data)
        {
            this.MessageID = MessageID;
        }

        /// <summary>
        /// 訊息代號
        /// </summary>
        public uint MessageID { get; private set; }
    }
}
