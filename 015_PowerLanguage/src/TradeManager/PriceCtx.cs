using System;

namespace PowerLanguage.TradeManager
{
    /// <summary>Formats prices of one instrument with as many decimals as its price step has.</summary>
    public struct PriceCtx
    {
        private readonly int m_decimals;

        public PriceCtx(double step, int minMove)
        {
            m_decimals = 0;
            var scaled = step * minMove;
            while (m_decimals < 10 && Math.Abs(scaled - Math.Round(scaled)) > 1e-9 * Math.Max(1, Math.Abs(scaled)))
            {
                scaled *= 10;
                m_decimals++;
            }
        }

        public string ToString(double price)
        {
            return ToString(price, 0);
        }

        /// <summary>extraDecimals more than the step has (an average price).</summary>
        public string ToString(double price, int extraDecimals)
        {
            return price.ToString("F" + (m_decimals + extraDecimals));
        }
    }

    public interface IAccounts : IDataSource<Account>
    {
    }
}
