using System.Collections.Generic;

namespace XSim
{
    // the gateway client and the sign-on client that the delegates name; nothing calls a member of them
    public class XSimClient
    {
    }

    public class ResultTagValues : Dictionary<string, string>
    {
    }

    public class XSimIvrClient
    {
    }

    public class IvrClientSignonResultArgs : System.EventArgs
    {
    }

    // hands a trading center its broker and tells which markets the broker supports
    public static class BrokerCreater
    {
        public const Cubic.CSTC.TW.MarketSupport MarketSupport = Cubic.CSTC.TW.MarketSupport.Futures | Cubic.CSTC.TW.MarketSupport.Stocks;

        public static void InitializeBroker(Fenvivia.BaseTradingCenter tradingCenter)
        {
            Cubic.CSTC.TW.MarketLoader.Initialize(tradingCenter, MarketSupport);
            tradingCenter.SetBroker(new Cubic.CSTC.SimBroker("XSim"));
        }
    }
}
