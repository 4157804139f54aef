using System;
using System.Runtime.InteropServices;
using System.Text;

namespace IxteTo.DataFeeds
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SBar
    {
        public int Date;
        public int Time;
        public double Open;
        public double High;
        public double Low;
        public double Close;
        public Single UpVolume;
        public Single DownVolume;
        public Single UnchangedVolume;
        public Single TotalVolume;
        public Single UpTicks;
        public Single DownTicks;
        public Single UnchangedTicks;
        public Single TotalTicks;
        public int Status;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SBar2
    {
        public Int64 Ticks;

        public double Open;
        public double High;
        public double Low;
        public double Close;

        public UInt32 UpVolume;
        public UInt32 DownVolume;
        public UInt32 UnchangedVolume;
        public UInt32 TotalVolume;

        public UInt32 UpTicks;
        public UInt32 DownTicks;
        public UInt32 UnchangedTicks;
        public UInt32 TotalTicks;

        public Int32 Status;
    }

    // the structs' bytes, one after another
    public static class BarsPack
    {
        public static byte[] Bars2Bytes(STick[] _bars) { return ToBytes(_bars); }
        public static byte[] Bars2Bytes(SBar[] _bars) { return ToBytes(_bars); }
        public static byte[] Bars2Bytes(SBarEx[] _bars) { return ToBytes(_bars); }
        public static byte[] Bars2Bytes(STick2[] _bars) { return ToBytes(_bars); }
        public static byte[] Bars2Bytes(SBar2[] _bars) { return ToBytes(_bars); }
        public static byte[] Bars2Bytes(SBarEx2[] _bars) { return ToBytes(_bars); }

        public static byte[] StatusLine2Bytes(SStatusLine _line)
        {
            return ToBytes(new SStatusLine[] { _line });
        }

        internal static unsafe byte[] ToBytes<T>(T[] _items) where T : unmanaged
        {
            fixed (T* ptr = _items)
            {
                return Packer._Some2Bytes((byte*)ptr, sizeof(T), _items.Length);
            }
        }
    }

    public static class Packer
    {
        public static unsafe byte[] _Some2Bytes(byte* p, int size, int count)
        {
            byte[] result = new byte[size * count];
            if (result.Length > 0)
                Marshal.Copy((IntPtr)p, result, 0, result.Length);
            return result;
        }

        public static unsafe void memcpy(byte[] src, byte* dst)
        {
            if (src.Length > 0)
                Marshal.Copy(src, 0, (IntPtr)dst, src.Length);
        }
    }

    public static unsafe class SymbolInfoPack
    {
        public static SymbolInfo CreateSymbolInfo(string name, SymbolCategory category, string root, string description,
            string exchange, DateTime expiry, string currency, PriceScaleCodes priceScale, double pointValue, double minMove)
        {
            SymbolInfo _si = CreateSymbolInfo(name, category, root, description, exchange, "", 0, "", currency, priceScale, pointValue, minMove);
            Fill(_si.expiry, 32, expiry == DateTime.MaxValue ? "" : expiry.ToString("yyyyMMdd"));
            return _si;
        }

        public static SymbolInfo CreateSymbolInfo(string name, SymbolCategory category, string root, string description,
            string exchange, string interval, double strike, string optType, string currency, PriceScaleCodes priceScale,
            double pointValue, double minMove)
        {
            SymbolInfo _si = new SymbolInfo();
            Fill(_si.symbol_name, 32, name);
            Fill(_si.secType, 10, ((int)category).ToString());
            Fill(_si.root, 32, root);
            Fill(_si.description, 80, description);
            Fill(_si.exchange, 32, exchange);
            Fill(_si.market_name, 32, exchange);
            Fill(_si.interval, 32, interval);
            _si.strike = strike;
            Fill(_si.option_type, 16, optType);
            Fill(_si.currency, 10, currency);
            _si.priceScale = (int)priceScale;
            _si.pointValue = pointValue;
            _si.minMovement = minMove;
            return _si;
        }

        public static byte[] SymbolInfo2Bytes(SymbolInfo[] _infos)
        {
            return BarsPack.ToBytes(_infos);
        }

        // ANSI text, cut to the field and ended with a zero
        private static void Fill(sbyte* dst, int size, string text)
        {
            byte[] bytes = Encoding.Default.GetBytes(text ?? "");
            int n = Math.Min(bytes.Length, size - 1);
            for (int i = 0; i < n; i++)
                dst[i] = (sbyte)bytes[i];
            dst[n] = 0;
        }
    }
}
