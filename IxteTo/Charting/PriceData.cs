// The platform SDK's instrument type and status codes that 010_ElsaVia compares with its own symbol-type codes
// (StockRT 1010, IndexPrice 2000, IndexOrder 2010, FutureRT 3010, FutureOrder 3040, OptionRT 4010, IndexStatus 2990 ...).
namespace IxteTo.Charting.PriceData
{
    public static class InstrumentStatus
    {
        /// <summary>The index status: index values come after the trades they are computed from.</summary>
        public const short Late = 2990;
    }

    public static class InstrumentType
    {
        public const short Stock = 1010;
        public const short Stock2 = 1020;
        public const short Stock3 = 1030;
        public const short Index = 2000;
        public const short Index2 = 2010;
        public const short Future = 3010;
        public const short Future2 = 3020;
        public const short FutureIndex = 3030;
        public const short FuturesOrder = 3040;
        public const short FuturesOrder2 = 3050;
        public const short Option = 4010;
    }
}
