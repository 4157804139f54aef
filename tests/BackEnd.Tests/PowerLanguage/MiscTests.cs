using System;
using System.Drawing;
using ATCenterProxy.interop;
using PowerLanguage;
using PowerLanguage.Strategy.implementation;
using PowerLanguage.TradeManager;
using TmOrder = PowerLanguage.TradeManager.Order;
using Xunit;

namespace BackEnd.Tests.PowerLanguage
{
    public class MiscTests
    {
        static readonly DateTime T0 = new DateTime(2026, 12, 1, 9, 30, 0);

        [Fact]
        public void ResolutionDescriptorsAndTheirEquality()
        {
            var pf = Resolution.CreatePointAndFigure(EResolution.Minute, 5, 0.5, 3, PointAndFigureBasis.HighLow, true);
            Assert.Equal(ChartType.PointAndFigure, pf.ChartType);
            Assert.Equal(3, pf.Attributes[1088]);
            Assert.Equal(pf, Resolution.CreatePointAndFigure(EResolution.Minute, 5, 0.5, 3, PointAndFigureBasis.HighLow, true));
            Assert.NotEqual(pf, Resolution.CreatePointAndFigure(EResolution.Minute, 5, 0.5, 3, PointAndFigureBasis.HighLow, false));
            Assert.Equal(ChartType.Kagi, Resolution.CreateKagi(EResolution.Tick, 1, KagiReversalType.PERCENT, 1, 2, false).ChartType);
            Assert.Equal(6, Resolution.CreateRenko(EResolution.Minute, 1, RenkoBoxSizeType.FIXEDPRICE, 2, true, false, true, false).Attributes.Count);
            Assert.Equal(3, Resolution.CreateLineBreak(EResolution.Minute, 1, 3, false).Attributes[1092]);
            Assert.True(Resolution.CreateHeikinAshi(EResolution.Minute, 1, false) != new Resolution(EResolution.Minute, 1));
            Assert.Equal(1, Resolution.CreateFootPrint(EResolution.Minute, 1, CumulativeDeltaChartType.NOTHING, FootPrintChartType.TOTAL_VOL, false).Attributes[1120]);
            Assert.Equal(ChartType.CumulativeDelta, Resolution.CreateCumulativeDelta(EResolution.Minute, 1, CumulativeDeltaChartType.NOTHING, true).ChartType);
            Assert.True(new Resolution(EResolution.Minute, 1) == new Resolution(EResolution.Minute, 1));
        }

        [Fact]
        public void SaveAndLoadRoundTrip()
        {
            var r = Resolution.CreateRenko(EResolution.Minute, 1, RenkoBoxSizeType.PERCENT, 2, true, false, true, false);
            Assert.Equal(r, (Resolution)SerializeUtils.Load(SerializeUtils.Save(r)));
        }

        [Fact]
        public void InstrumentValuesAndItsSymbolRecord()
        {
            var i = new Instrument("ESZ6", "CME", "ES", "E-mini", T0, T0, 0.01, 50, 25.7, new Resolution(EResolution.Minute, 1),
                0, "feed", ESymbolCategory.Future, RequestTimeZone.Local, RequestQuoteField.Trade, "s", new DataRequest(), 0,
                OptionType.Call, BuildVolumeOn.Volume, 0, 3, 0);
            Assert.Equal(0.5, i.PointValue, 9);
            Assert.Equal(0.257, i.PriceStep, 9);
            var si = i.ASymbolInfo2;
            Assert.Equal(25, si.MinMove);
            Assert.Equal((MTPA_MCSymbolCurrency)3, si.SymbolCurrency);
            Assert.Equal((MTPA_MCSymbolCategories)(int)ESymbolCategory.Future, si.SymbolCategory);
            Assert.StartsWith("Name: ESZ6, Root: ES, Description: E-mini, Exchange: CME, BPV: 50, MinMove: 25, PriceScale: 0" + 0.01.ToString(".##"), si.toString());
        }

        [Fact]
        public void DrawingErrorCodesGiveTheirText()
        {
            Assert.Equal("Too many text objects on the chart.", new TextObjectException(-11).Message);
            Assert.Equal("The beginning and ending points were the same.", new TrendLineObjectException(-5).Message);
            Assert.Equal("Unknown error", new ArrowObjectException(1).Message);
            Assert.Equal(-2, ((TextObjectException)SerializeUtils.Load(SerializeUtils.Save(new TextObjectException(-2)))).Error);
        }

        class Strategy : PortfolioStrategyBase
        {
            public override IStrategy[] Signals { get { return new IStrategy[0]; } }
            public override bool Paused { get; set; }
            public override double RiskCapital { get { return 0; } }
            public override void ForceClosePosition() { }
            public override string Status { set { } }
            public override int EntryContracts { get; set; }
            public override bool AllowEntries { get; set; }
            public override bool AllowEntriesLong { get; set; }
            public override bool AllowEntriesShort { get; set; }
        }

        class Portfolio : PortfolioStrategiesColl
        {
            public Portfolio(params Strategy[] s) { m_strategies.Items.AddRange(s); }
        }

        [Fact]
        public void PortfolioDataOfStrategiesAndTheirCollection()
        {
            var s = new Strategy();
            var p = new Portfolio(s);
            p.PortfolioStrategies[0].PortfolioData["k"] = 5;
            p.CommonPortfolioData["c"] = null;
            Assert.Equal(5, s.PortfolioData["k"]);
            Assert.True(p.CommonPortfolioData.ContainsKey("c"));
            Assert.Null(p.CommonPortfolioData["missing"]);
            Assert.Throws<NotSupportedException>(() => p.MyPortfolioData);
            p.Dispose();
            Assert.False(s.PortfolioData.ContainsKey("k"));
            Assert.Throws<ObjectDisposedException>(() => p.PortfolioStrategies);
        }

        [Fact]
        public void TradeManagerRowsFromTheCenterItems()
        {
            var info = new object[] { "PriceScale", 100.0, "BrokerName", "Prof", "Account", "A1", "Symbol", "EURUSD", "BrokerSymbol", "EUR/USD" };
            var order = new TmOrder(Fake.Of<ITC_OrderItem>(Concat(info, "Birthday", T0, "OrderTicket", (7L << 32) | 9, "QuantityTotal", 5,
                "QuantityFilled", 2, "StopPrice", 1.5, "AvgFillPrice", 1.25, "State", ETM_OrderState.ETM_OrderStatePartiallyFilled,
                "TIF", ETM_OrderTIF.ETM_OrderTIFGTC, "OrderName", "Entry", "OrderTicketEx", "mc1")));
            Assert.Equal(7, order.OrderID);
            Assert.Equal(3, order.LeftContracts);
            Assert.Equal(1.5.ToString("F2"), order.StopPriceStr);
            Assert.Equal(1.25.ToString("F3"), order.ExecPriceStr);
            Assert.Equal("", order.LimitPriceStr);
            Assert.Equal("Partially Filled", order.StateStr);
            Assert.Equal("GTC", order.TIFStr);
            Assert.False(order.IsDead);
            Assert.Equal("EURUSD (EUR/USD)", order.SymbolStr);

            var pos = new Position(Fake.Of<ITC_PositionItem>(Concat(info, "BrokerMP", -2, "AvgFillPrice", 1.1, "BrokerOpenProfit", 30.0, "CurrencyCode", "EUR")));
            Assert.Equal("Short", pos.PositionStr);
            Assert.Equal("€" + 30.0.ToString("N"), pos.OpenPLStr);

            var acc = new Account(Fake.Of<ITC_AccountItem>("Profile", "Prof", "AccountName", "A1", "Balance", 1500.0, "Equity", 0.5,
                "EquityInPrcnt", true, "Currency", "USD", "ExtAttributes", new object[,] { { "k", "v" } }));
            Assert.Equal("$" + 1500.0.ToString("N"), acc.BalanceStr);
            Assert.Equal(0.5.ToString("P"), acc.EquityStr);
            Assert.Equal("N/A", acc.OpenPLStr);
            Assert.Equal("v", acc.ExtAttributes["k"]);

            var log = new Log(Fake.Of<ITC_LogItem>("Time", T0, "ID", 42L, "Message", "m", "Category", ETM_MessageCategory.ETM_Warning));
            Assert.Equal("42", log.ID);
            Assert.Equal("Warning", log.CategoryStr);
            Assert.Equal("XYZ", CurrencyUtils.SignByAbbr("XYZ"));
        }

        static object[] Concat(object[] a, params object[] b)
        {
            var r = new object[a.Length + b.Length];
            a.CopyTo(r, 0);
            b.CopyTo(r, a.Length);
            return r;
        }

        [Fact]
        public void OrderParamsAsMtpa()
        {
            var o = new OrderParams { action = MTPA_OrdrActn.MTOA_Sell, category = MTPA_OrdrCtgry.MTOC_Limit, contracts = 3,
                limit_price = 1.25, stop_price = 1.2, tif = MTPA_OrdrTimeInForce.MTIF_TIF_GTD, gtd = T0 }.AsMTPA;
            Assert.Equal(MTPA_OrdrActn.MTOA_Sell, o.Action);
            Assert.Equal(MTPA_OrdrCtgry.MTOC_Limit, o.Category);
            Assert.Equal(3, o.Quantity);
            Assert.Equal(1.25, o.LimitPrice);
            Assert.Equal(1.2, o.StopPrice);
            Assert.Equal(MTPA_OrdrTimeInForce.MTIF_TIF_GTD, o.TIFType);
            Assert.Equal(T0, o.TIFGTDDate);
        }

        [Fact]
        public void PlotAttributesAndSessions()
        {
            var p = new PlotAttributes(7);
            Assert.Equal("Plot7", p.Name);
            Assert.Equal(Color.Blue, p.Color);
            Assert.Equal(5, p.Precision);
            Assert.Equal(1, new PlotAttributes("x", EPlotShapes.Histogram, Color.Red, Color.Black, 3, EPlotStyle.Dash, false).Width);
            var s = new StringPlotAttributes(0);
            Assert.Equal(new object[] { "Plot0", Color.Red, Color.Black }, new object[] { s.Name, s.Color, s.BGColor });
            var a = new SessionObject(1, 5, 0.375, 0.6875, true);
            var b = new SessionObject(DayOfWeek.Monday, DayOfWeek.Friday, new TimeSpan(9, 0, 0), new TimeSpan(16, 30, 0), true);
            Assert.True(a == b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.False(a == new SessionObject(1, 5, 0.375, 0.6875, false));
        }
    }
}
