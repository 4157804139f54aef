/*
 * Converts arrays of feed records to byte arrays and back. Pack and UnPack choose a path from
 * typeof(T). RTTick and Bar arrays are copied as raw memory through the IxteTo.DataFeeds packer
 * helpers, MarketViewData goes through its POD raw struct one record at a time, and any other type
 * goes through BinaryFormatter. DOMData has its own pair of methods using protobuf-net under the
 * prod alias. Each raw unpack assumes the bytes are a whole number of records in the current
 * struct layout.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using prod = ProtoBuf;

namespace LMAX.Common
{
    public static class Packer
    {
        // unsafe methods

        public unsafe static byte[] PackUnsafeTick(params RTTick[] _ticks)
        {
            // Pinning keeps the array from moving while the helper reads it through the pointer.
            // The helper is also given the element size and the element count.
            fixed (RTTick* ptr = _ticks)
            {
                return IxteTo.DataFeeds.Packer._Some2Bytes((byte*)ptr, sizeof(RTTick), _ticks.Length);
            }
        }

        public unsafe static byte[] PackUnsafeBar(params Bar[] _bars)
        {
            fixed (Bar* ptr = _bars)
            {
                return IxteTo.DataFeeds.Packer._Some2Bytes((byte*)ptr, sizeof(Bar), _bars.Length);
            }
        }

        public unsafe static byte[] PackUnsafeMVD(params MarketViewData[] _data)
        {
            // The buffer holds exactly one raw record per input element, each written at its own
            // offset.
            byte[] result = new byte[_data.Length * sizeof(MarketViewDataRaw)];

            fixed (byte* bytes = result)
            {
                MarketViewDataRaw* data = (MarketViewDataRaw*)bytes;
                for (int i = 0; i < _data.Length; i++)
                {
                    data[i] = _data[i].POD;
                }
            }

            return result;
        }

        public unsafe static MarketViewData[] UnPackUnsafeMVD(byte[] _data)
        {
            int count = _data.Length / sizeof(MarketViewDataRaw);
            // The byte length must be a whole number of records. For example, with 24-byte
            // records, 100 bytes gives a count of 4, and 96 != 100 trips the assertion.
            Trace.Assert(count * sizeof(MarketViewDataRaw) == _data.Length);

            MarketViewData[] result = new MarketViewData[count];

            fixed (byte* bytes = _data)
            {
                MarketViewDataRaw* data = (MarketViewDataRaw*)bytes;
                for (int i = 0; i < count; i++)
                {
                    result[i] = new MarketViewData(data[i]);
                }
            }
            return result;
        }

        public unsafe static RTTick[] UnPackUnsafeTick(byte[] _data)
        {
            int count = _data.Length / sizeof(RTTick);
            Trace.Assert(count * sizeof(RTTick) == _data.Length);
            RTTick[] result = new RTTick[count];
            fixed (RTTick* ptr = result)
            {
                // Copies the incoming bytes straight into the pinned result array.
                IxteTo.DataFeeds.Packer.memcpy(_data, (byte*)ptr);
            }
            return result;
        }

        public unsafe static Bar[] UnPackUnsafeBar(byte[] _data)
        {
            int count = _data.Length / sizeof(Bar);
            Trace.Assert(count * sizeof(Bar) == _data.Length);
            Bar[] result = new Bar[count];
            fixed (Bar* ptr = result)
            {
                IxteTo.DataFeeds.Packer.memcpy(_data, (byte*)ptr);
            }
            return result;
        }

        // common pack/unpack
        public static byte[] Pack<T>(params T[] _items)
        {
            if (typeof(T).Equals(typeof(RTTick)))
            {
                // T is RTTick on this path, so the as-cast returns the same array rather than
                // null.
                return PackUnsafeTick(_items as RTTick[]);
            }
            else if (typeof(T).Equals(typeof(Bar)))
            {
                return PackUnsafeBar(_items as Bar[]);
            }
            else if (typeof(T).Equals(typeof(MarketViewData)))
            {
                return PackUnsafeMVD(_items as MarketViewData[]);
            }
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, _items);
                // GetBuffer returns the stream's internal buffer, which can be longer than the
                // serialized bytes. The BinaryFormatter in UnPack stops at the end of the object
                // graph.
                return ms.GetBuffer();
            }
        }
        public static T[] UnPack<T>(byte[] _data)
        {
            // A null buffer unpacks to an empty array rather than throwing.
            if (null == _data)
            {
                return new T[0];
            }
            else if (typeof(T).Equals(typeof(RTTick)))
            {
                return UnPackUnsafeTick(_data) as T[];
            }
            else if (typeof(T).Equals(typeof(Bar)))
            {
                return UnPackUnsafeBar(_data) as T[];
            }
            else if (typeof(T).Equals(typeof(MarketViewData)))
            {
                return UnPackUnsafeMVD(_data) as T[];
            }
            using (MemoryStream ms = new MemoryStream(_data))
            {
                // The cast requires the stream to hold a T[], as written by Pack<T>.
                return (T[])new BinaryFormatter().Deserialize(ms);
            }
        }

        // dom data

        public static byte[] PackDOM(params DOMData[] _items)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                prod.Serializer.Serialize(ms, _items);
                // ToArray copies only the bytes that were written.
                return ms.ToArray();
            }
        }

        public static DOMData[] UnPackDOM(byte[] _data)
        {
            using (MemoryStream ms = new MemoryStream(_data))
            {
                return prod.Serializer.Deserialize<DOMData[]>(ms);
            }
        }
    }
}
