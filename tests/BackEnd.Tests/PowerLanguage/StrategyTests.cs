using System;
using System.Linq;
using PowerLanguage;
using PowerLanguageExample;
using Xunit;

namespace BackEnd.Tests.PowerLanguage
{
    public class StrategyTests
    {
        static readonly DateTime T0 = new DateTime(2026, 12, 1);

        static ROList<T> List<T>(params T[] items)
        {
            var l = new ROList<T>();
            l.Items.AddRange(items);
            return l;
        }

        [Fact]
        public void PositionStatisticsOverTrades()
        {
            var entry = new TradeOrder(100, 3, T0, 2, "In", EOrderAction.Buy, OrderCategory.Market);
            var exit = new TradeOrder(110, 7, T0.AddDays(4), 2, "Out", EOrderAction.Sell, OrderCategory.Limit);
            var pos = Fake.Of<IMarketPosition>("ClosedTrades", List<ITrade>(new Trade(entry, exit, 20, 1)),
                "OpenTrades", List<ITrade>(), "Profit", 20.0);
            var empty = Fake.Of<IMarketPosition>("ClosedTrades", List<ITrade>(), "OpenTrades", List<ITrade>());
            var strategy = Fake.Of<IStrategy>("Bars", Fake.Of<IInstrument>("CurrentBar", 10),
                "Positions", List(pos, empty), "CurrentPosition", pos);
            Assert.Equal(7, strategy.BarsSinceEntry());
            Assert.Equal(3, strategy.BarsSinceExit());
            Assert.Equal(100.0, strategy.EntryPrice());
            Assert.Equal(T0, strategy.EntryTime());
            Assert.Equal(110.0, strategy.ExitPrice());
            Assert.Equal(1, strategy.MaxEntries());
            Assert.Equal(20.0, strategy.PositionProfit());
            Assert.Equal(0, strategy.CurrentEntries());
            Assert.Equal(2, strategy.MaxPositionsAgo());
            Assert.Equal(0, strategy.BarsSinceEntry(1));
            Assert.Equal(0.0, strategy.EntryPrice(1));
            Assert.Equal(DateTime.MinValue, strategy.ExitTime(1));
        }

        [Fact]
        public void TradeRecords()
        {
            var entry = new TradeOrder(50, 1, T0, 3, "Short", EOrderAction.SellShort, OrderCategory.Stop);
            var open = new Trade(entry, -5, 1);
            var closed = new Trade(open, new TradeOrder(45, 2, T0, 3, "Cover", EOrderAction.BuyToCover, OrderCategory.Market), 15, 2);
            Assert.True(open.IsOpen);
            Assert.False(open.IsLong);
            Assert.False(closed.IsOpen);
            Assert.Same(entry, closed.EntryOrder);
            Assert.Null(open.ExitOrder);
            Assert.Equal(15.0, closed.Profit);
            Assert.Equal(3, closed.ExitOrder.Contracts);
        }

        [Fact]
        public void OrdersReachTheHostWithIdsPricesAndLots()
        {
            var ctl = new PrintingOrderControl();
            IOrderCreator c = new ExampleOrderCreator(ctl);
            var buy = c.MarketNextBar(new SOrderParameters(Contracts.CreateUserSpecified(2), "Entry", EOrderAction.Buy));
            var now = c.MarketThisBar(new SOrderParameters("Now", EOrderAction.SellShort));
            var stop = c.Stop(new SOrderParameters(Contracts.Default, "Stop", EOrderAction.Sell, OrderExit.FromEntry(buy)));
            var limit = c.Limit(new SOrderParameters("Cover", EOrderAction.BuyToCover));
            var stopLimit = c.StopLimit(new SOrderParameters("SL", EOrderAction.Buy));
            buy.Send();
            now.Send("Renamed", 3);
            stop.Send(95.5);
            limit.Send(90, 1);
            stopLimit.Send(101, 102);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, ctl.Generated.Select(o => o.OrderID));
            Assert.True(ctl.Generated[0].Contract.IsUserSpecified && ctl.Generated[0].Contract.Contract == 2);
            Assert.Equal("Renamed", ctl.Generated[1].Name);
            Assert.Equal(3, ctl.Generated[1].Contract.Contract);
            Assert.Equal(95.5, ctl.Generated[2].Price1);
            Assert.Equal(new[] { 101.0, 102.0 }, new[] { ctl.Generated[4].Price1, ctl.Generated[4].Price2 });
            Assert.Equal(new[] { false, true, false }, ctl.Registered.Take(3).Select(o => o.OnClose));
            Assert.Same(buy, stop.Info.OrderExit.Entry);
            Assert.Equal(OrderCategory.StopLimit, stopLimit.Info.Category);
            Assert.True(limit.Info.IsExit && limit.Info.IsShort);
        }

        [Fact]
        public void OrderNameFallsBackToTheActionAndIsCut()
        {
            Assert.Equal("SellShort", new Order(null, EOrderAction.SellShort, OrderCategory.Market, Contracts.Default, true, null).Name);
            Assert.Equal("abcdefghijklmnopqrst", new Order("abcdefghijklmnopqrstuvwxy", EOrderAction.Buy, OrderCategory.Market, Contracts.Default, true, null).Name);
        }
    }
}
