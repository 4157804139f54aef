using System;
using System.Drawing;
using PowerLanguage;
using Xunit;

namespace BackEnd.Tests.PowerLanguage
{
    public class FunctionsTests
    {
        // closes 10, 9, 8 ... bars ago: [0]=10, [1]=9, ...
        static readonly Lambda<double> Close = new Lambda<double>(b => 10 - b);

        [Fact]
        public void IndicatorMaths()
        {
            Assert.Equal(27.0, Close.Summation(3));
            Assert.Equal(8.0, Close.Average(3, 1));
            Assert.Equal(7.0, Close.Lowest(4));
            int bar;
            Assert.Equal(8.0, Close.Highest(3, out bar, 2));
            Assert.Equal(2, bar);
            var up = new Lambda<double>(b => b == 0 ? 11 : 9);
            Assert.True(up.CrossesOver(new ConstantObject<double>(10), 1));
            Assert.False(up.CrossesUnder(10, 1));
            Assert.True(new Lambda<double>(b => -up[b]).CrossesUnder(-10, 1));
            Assert.Equal(Math.Sqrt(2.0 / 3), Close.StandardDeviationCustom(3, 1), 9);
            Assert.Equal(9 + 2 * Math.Sqrt(2.0 / 3), Close.BollingerBandCustom(3, 2), 9);
            double slope = 0, angle = 0, intercept = 0;
            Assert.Equal(10.0, Close.LinearRegCustom(3, 0, ref slope, ref angle, ref intercept), 9);
            Assert.Equal(1.0, slope, 9);
            Assert.Equal(0.0, Close.StandardError(5), 9);
            Assert.Equal(7.0, Close.ExtremeLow(4, ref bar));
            Assert.Equal(3, bar);
            Assert.Equal("b", PublicFunctions.Iff(false, "a", "b"));
            Assert.Equal(1.0, PublicFunctions.Min(3, 1, 2));
            Assert.Equal(3.0, PublicFunctions.Max(3, 1, 2));
            Assert.Equal(Color.FromArgb(255, 128, 0, 127), PublicFunctions.GradientColor(5, 0, 10, Color.Red, Color.Blue));
        }

        [Fact]
        public void SummationIfReadsTheConditionAtTheOffset()
        {
            var even = new Lambda<bool>(b => b % 2 == 0);
            Assert.Equal(18.0, PublicFunctions.SummationIf(even, Close, 3));
            Assert.Equal(8.0, PublicFunctions.SummationIf(even, Close, 3, 1));
        }

        [Fact]
        public void GradientColorIsOpaque()
        {
            Assert.Equal(255, PublicFunctions.GradientColor(-1, 0, 10, Color.Red, Color.Blue).A);
        }

        [Fact]
        public void PivotsAndTrueRangeOfTheStudy()
        {
            var high = new Lambda<double>(b => new double[] { 5, 6, 9, 6, 5, 4, 3, 2 }[b]);
            var low = new Lambda<double>(b => new double[] { 4, 2, 3, 5 }[b]);
            var study = Fake.Of<IStudy>("Bars", Fake.Of<IInstrument>("High", high, "Low", low,
                "Close", new Lambda<double>(b => b == 1 ? 1 : 5)));
            int bar = 0;
            Assert.Equal(9.0, study.PivotHigh(high, 5, 2, 2, 1, ref bar));
            Assert.Equal(2, bar);
            Assert.Equal(2.0, study.PivotLow(low, 3, 1, 1, 1, ref bar));
            Assert.Equal(1, bar);
            Assert.Equal(-1.0, study.PivotHigh(high, 5, 2, 2, 2, ref bar));
            Assert.Equal(4.0, study.TrueRange());
        }

        [Fact]
        public void BinarySearchGivesTheInsertionPointWhenAbsent()
        {
            var list = new[] { 1, 3, 5, 7 };
            Assert.Equal(2, Algorithms.BinarySearch(list, 5, (a, b) => a.CompareTo(b)));
            Assert.Equal(2, Algorithms.BinarySearch(list, 4, (a, b) => a.CompareTo(b)));
            Assert.Equal(4, Algorithms.BinarySearch(list, 9, (a, b) => a.CompareTo(b)));
        }
    }
}
