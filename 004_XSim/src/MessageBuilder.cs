/*
 * Builds a text message of fields, each ending in a 0x01 separator, starting with SeqNo and an
 * optional Cmd, then turns it into bytes ending in a newline. Add fields with Append and call
 * ToSendBytes last, because it rewrites the builder's final separator.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Windows.Forms;

namespace XSim
{
    public delegate void ResultEventHandler(XSimClient sender, ResultTagValues values);
    public delegate void ConnectErrorEventHandler(XSimClient sender, string errmsg);
}

namespace XSim
{
	public class MessageBuilder
	{
		private uint MsgSeqNo_ = 0;
		private StringBuilder Builder_ = new StringBuilder();

        public MessageBuilder(uint seqno, string cmd)
        {
            this.MsgSeqNo_ = seqno;
            this.Append(string.Format("SeqNo={0}", seqno));
            if (!string.IsNullOrEmpty(cmd))
            {
                this.Append(string.Format("Cmd={0}", cmd));
            }
        }
        public uint MsgSeqNo
        {
            get { return this.MsgSeqNo_; }
        }
        public override string ToString()
        {
            return this.Builder_.ToString();
        }
        public void Append(string arg)
        {
            // Because every field gets its own trailing 0x01, the last field always ends with one.
            this.Builder_.AppendFormat("{0}\x0001", arg);
        }
		public Byte[] ToSendBytes()
		{
            int last = this.Builder_.Length;
			if (last > 0) 
			{
				// Example: SeqNo=5, Cmd=Login gives "SeqNo=5\x01Cmd=Login\x01", sent as
				// "SeqNo=5\x01Cmd=Login\n".
				if (this.Builder_[last-1] == 0x0001) 
				{
					this.Builder_[last - 1] = (char)0x0A;
				}
				else
				{
					this.Builder_.Append((char)0x0A);
				}
			}

            return System.Text.Encoding.Default.GetBytes(this.ToString());
		}
	}
}
