/*
 * Builds and unpacks MPS protocol frames: a 7-byte head followed by a payload that may be
 * compressed and XOR-encoded. The send constructor compresses first through MPSClient.XCompress,
 * then encodes, copies the payload after the head and fills the head with MaintainHead. A receive
 * packet starts with no Context; once Context holds the payload, RecvFinaly undoes the two steps
 * in reverse order. The State flags record which steps apply, so both ends must agree on them and
 * on the 16-byte encode key.
 */
#define MASTER
#define UTF8ENCODING
#define IGNORE_EXCEPTION
#define REQ_ENCODEDATA
#define REQ_COMPRESS

using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Cube.Client.MPSNet
{
    /// <summary>
    /// 協議的封包
    /// </summary>
    internal class MPSPacket
    {
        /// <summary>
        /// Type codes stored in head byte 1. Several names share a value: PT_MIN, PT_CLIENT_MIN and
        /// PT_HEARTBEAT are 0, and PT_RESPONSE and PT_FORWARD are 7. PT_MAX is one past the last
        /// type.
        /// </summary>
        public enum PacketTypeEnum
        {
#pragma warning disable  1591
            /// <summary>
            /// 最小值
            /// </summary>
            PT_MIN = 0,
            /// <summary>
            /// 用戶端可收到的最小值
            /// </summary>
            PT_CLIENT_MIN = 0,
            /// <summary>
            /// 心跳
            /// </summary>
            PT_HEARTBEAT = 0,
            /// <summary>
            /// 契約交換
            /// </summary>
            PT_HANDSHAKEKEY = 1,
            /// <summary>
            /// 系統訊息
            /// </summary>
            PT_SYSMESSAGE = 2,
            /// <summary>
            /// 訂閱
            /// </summary>
            PT_SUBSCRIBE = 3,
            /// <summary>
            /// 廣播
            /// </summary>
            PT_BROADCAST = 4,
            /// <summary>
            /// 發佈
            /// </summary>
            PT_PUBLISH = 5,
            /// <summary>
            /// 請求
            /// </summary>
            PT_REQUEST = 6,
            /// <summary>
            /// 應答
            /// </summary>
            PT_RESPONSE = 7,
            /// <summary>
            /// 用戶端可收到的最大值
            /// </summary>
            PT_FORWARD = 7,
            /// <summary>
            /// 超過下列範圍
            /// </summary>
            PT_MAX = 8,
#pragma warning restore  1591
        }

        /// <summary>
        /// Flags stored in head byte 2: 0x01 means XOR-encoded, 0x02 means compressed, and 0x03
        /// means both.
        /// </summary>
        public enum StateEnum
        {
#pragma warning disable  1591
            /// <summary>
            /// 最小值
            /// </summary>
            STATE_MIN = 0,
            /// <summary>
            /// 無規定
            /// </summary>
            STATE_NORMAL = 0,
            /// <summary>
            /// 只執行加解密
            /// </summary>
            STATE_ENCODE = 0x01,
            /// <summary>
            /// 只處理壓縮
            /// </summary>
            STATE_COMPRESS = 0x02,
            /// <summary>
            /// 壓縮且加解密
            /// </summary>
            STATE_COMPRESS_AND_ENCODE = 0x03,
            /// <summary>
            /// 超過下列範圍
            /// </summary>
            STATE_MAX = 0x03,
#pragma warning restore  1591
        }

        /// <summary>
        /// Head layout: [0] STH_HEAD marker, [1] type, [2] state, [3] XOR check of bytes 4 to 6,
        /// [4..6] payload length with the low byte first.
        /// </summary>
        public const int HEAD_SIZE = 7;
        public const byte STH_HEAD = 0xFF;

        public PacketTypeEnum PacketType;
        public StateEnum State;

        public int ContextSeek;
        public byte[] Context;

        /// <summary>
        /// True only for packets built for sending; RecvFinaly returns at once for them, so a send
        /// payload is never decoded a second time.
        /// </summary>
        bool _bIsSend = false;

        MPSPacket(PacketTypeEnum pt, StateEnum st)
        {
            _bIsSend = false;

            PacketType = pt;
            State = st;
        }

        MPSPacket(PacketTypeEnum pt, StateEnum st, byte[] data, int size, byte[] encode)
        {
            _bIsSend = true;

            PacketType = pt;
            State = st;

            // An empty payload carries no flags, so nothing is compressed or encoded.
            if (size == 0)
                State = StateEnum.STATE_NORMAL;

            // Payloads over 2048 bytes are compressed whatever flags the caller passed.
            if (size > 2048)
                State |= StateEnum.STATE_COMPRESS;

            byte[] contextbuf = data;

            if ((State & StateEnum.STATE_COMPRESS) == StateEnum.STATE_COMPRESS)
            {
                if (MPSClient.XCompress(data, out contextbuf))            
                    size = contextbuf.Length;
                else
                {
                    // Compression failed: clear the bit so the head does not claim compression,
                    // and send the raw data.
                    State ^= StateEnum.STATE_COMPRESS;
                    contextbuf = data;
                }
            }

            // Encoding changes contextbuf in place; when no compression ran, that is the caller's
            // own data array. Byte i becomes b ^ (i mod 256) ^ encode[i mod 16]; for example, byte
            // 17 is XORed with 17 and encode[1]. The key therefore needs 16 bytes.
            if ((State & StateEnum.STATE_ENCODE) == StateEnum.STATE_ENCODE)
                for (int i = 0; i < size; i++)
                    contextbuf[i] = (byte)(contextbuf[i] ^
                                           (i % 0x100) ^ // 跟位置做 Xor 
                                           encode[i % 16]);

            // Head plus payload. The payload starts at HEAD_SIZE, and MaintainHead fills the head
            // last.
            Context = new byte[size + MPSPacket.HEAD_SIZE];

            if (size > 0)
                Array.Copy(contextbuf, 0,
                           Context, MPSPacket.HEAD_SIZE,
                           size);

            MaintainHead();
        }

        public static MPSPacket CreateSendPacket(PacketTypeEnum pt, StateEnum st, byte[] data, int size, byte[] encode)
        {
            return new MPSPacket(pt, st, data, size, encode);
        }

        public static MPSPacket CreateRecvPacket(PacketTypeEnum pt, StateEnum st)
        {
            return new MPSPacket(pt, st);
        }

        public void RecvFinaly(byte[] encode)
        {
            if (_bIsSend)
                return;

            if (Context != null && Context.Length > 0)
            {
                // Index 0 of Context is taken as the first payload byte, as on the send side, so
                // Context here holds the payload without the head. XOR with the same values
                // restores the original bytes.
                if ((State & StateEnum.STATE_ENCODE) == StateEnum.STATE_ENCODE)
                    for (int i = 0; i < Context.Length; i++)
                        Context[i] = (byte)(Context[i] ^
                                            (i % 0x100) ^
                                            encode[i % 16]);

                byte[] outbuf;

                // Uncompresses only after decoding, the reverse of sending. If XUncompress fails,
                // Context stays decoded but still compressed.
                if ((State & StateEnum.STATE_COMPRESS) == StateEnum.STATE_COMPRESS && MPSClient.XUncompress(Context, out outbuf))
                    Context = outbuf;
            }
        }

        public void MaintainHead()
        {
            if (Context != null)
            {
                Context[0] = MPSPacket.STH_HEAD;
                Context[1] = (byte)PacketType;
                Context[2] = (byte)State;

                // The length is split into three bytes: 70000 gives 112, 17 and 1 (1*65536 +
                // 17*256 + 112), and the check byte is 112^17^1 = 96. Lengths of 16777216 and
                // above lose their high bits.
                int size = Context.GetLength(0) - MPSPacket.HEAD_SIZE;
                Context[4] = (byte)(size % 256);
                Context[5] = (byte)((size / 256) % 256);
                Context[6] = (byte)((size / 65536) % 256);

                Context[3] = (byte)(Context[4] ^ Context[5] ^ Context[6]);
            }
        }

    }

}
