// A user study written against PowerLanguage and run over generated daily bars by the host's part of Host.cs.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using PowerLanguage;

namespace PowerLanguageExample
{
    /// <summary>Average of the last Length closes; where the close crosses over it: a text and a market buy.</summary>
    public sealed class CrossOverStudy
    {
        [Input] public int Length { get; set; }
        [Input] public Color TextColor { get; set; }

        private readonly ArraySeries<double> m_close;    // this bar's close, with history
        private readonly ArraySimple<int> m_crosses;     // crosses so far, no history
        private readonly ITextContainer m_texts;
        private readonly IOrderMarket m_buy;
        private int m_bar;

        public CrossOverStudy(IStudyControl host, ITextContainer texts, IOrderCreator orders)
        {
            Length = 3;
            TextColor = Color.Yellow;
            m_close = new ArraySeries<double>(host, 1);
            m_crosses = new ArraySimple<int>(host, 1);
            m_texts = texts;
            m_buy = orders.MarketNextBar(new SOrderParameters(Contracts.Default, "CrossUp", EOrderAction.Buy));
        }

        public void CalcBar(DateTime time, double close)
        {
            m_close[0][0] = close;
            var closes = new Lambda<double>(b => m_close[b][0]);
            var average = new Lambda<double>(b => closes.Average(Length, b));
            Console.WriteLine("{0:yyyy-MM-dd} close {1:F2} average({2}) {3:F2}", time, close, Length, average[0]);
            if (++m_bar > Length && closes.CrossesOver(average, 1))
            {
                m_crosses[0][0]++;
                var text = m_texts.Create(new ChartPoint(time, close), "cross " + m_crosses[0][0]);
                text.Color = TextColor;
                m_buy.Send();
            }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new StudyHost(16);
            var orders = new PrintingOrderControl();
            var texts = new ExampleTexts();
            var study = new CrossOverStudy(host, texts, new ExampleOrderCreator(orders));

            foreach (var input in InputsScaner.Scan(study))
            {
                if (input.Name == "Length")
                {
                    string length = args.Length > 0 ? args[0] : "4";
                    try { input.Verify(length); input.Value = length; }
                    catch (TargetInvocationException e) { Console.WriteLine("input Length = {0} refused: {1}", length, e.InnerException.Message); }
                }
                input.Apply();
                Console.WriteLine("input {0} = {1}", input.Name, input.Value);
            }

            host.Indexer = new RingIndexator(Math.Max(16, study.Length + 1)); // the average a bar ago reaches Length bars back
            host.Initialize();
            var day = new DateTime(2026, 12, 1);
            for (int bar = 0; bar < 20; bar++)
            {
                if (bar > 0) host.CloseBar();
                study.CalcBar(day.AddDays(bar), Math.Round(100 + 5 * Math.Sin(bar / 2.0), 2));
            }

            Console.WriteLine("{0} texts: {1}", texts.Ids.Count,
                string.Join(", ", ((ITextContainer)texts).GetTextObjects(EDrawingSource.AnyTechOrManual).Select(t => t.Text)));
            Console.WriteLine("{0} orders sent", orders.Generated.Count);
        }
    }
}
