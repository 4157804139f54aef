using System;
using PowerLanguage;
using PowerLanguageExample;
using Xunit;

namespace BackEnd.Tests.PowerLanguage
{
    public class ArraysTests
    {
        [Fact]
        public void ArraySeriesKeepHistory()
        {
            var host = new StudyHost(4);
            var a = new ArraySeries<int>(host, 3) { DefaultValue = 7 };
            var m = new Array2DSeries<double>(host, 2, 2);
            host.Initialize();
            Assert.Equal(new[] { 7, 7, 7 }, a[0]);
            a[0][1] = 5;
            m[0][1, 1] = 2.5;
            host.CloseBar();
            Assert.Equal(5, a[1][1]);
            Assert.Equal(2.5, m[1][1, 1]);
            a[0][1] = 9;
            m[0][1, 1] = 4;
            host.Recovery();
            Assert.Equal(5, a[0][1]);
            Assert.Equal(2.5, m[0][1, 1]);
            Assert.Equal(1, m.Length2);
        }

        [Fact]
        public void ArraySimpleKeepCurrentAndBackup()
        {
            var host = new StudyHost(4);
            var s = new ArraySimple<string>(host, 2) { DefaultValue = "x" };
            var g = new Array2DSimple<int>(host, 2, 3);
            host.Initialize();
            Assert.Equal("x", s[0][1]);
            s[0][0] = "a";
            g[0][1, 2] = 3;
            host.CloseBar();
            s[0][0] = "b";
            g[0][1, 2] = 4;
            Assert.Equal("b", s[1][0]);
            host.Recovery();
            Assert.Equal("a", s[0][0]);
            Assert.Equal(3, g[0][1, 2]);
        }

        [Fact]
        public void ArraySimpleStartsAgainFromTheDefaultOnRecalculation()
        {
            var host = new StudyHost(4);
            var g = new Array2DSimple<int>(host, 2, 3);
            host.Initialize();
            g[0][1, 2] = 3;
            host.Initialize();
            Assert.Equal(0, g[0][1, 2]);
        }

        [Fact]
        public void LambdasAndConstant()
        {
            int v = 1;
            IVar<int> r = new LambdaRef<int>(b => v * 10 + b, x => v = x);
            r.Value = 4;
            Assert.Equal(41, r[1]);
            Assert.Equal(7, new ConstantObject<int>(7)[5]);
            Assert.Equal(3, new Lambda<int>(b => b)[3]);
            Assert.Throws<ArgumentNullException>(() => new Lambda<int>(null));
        }
    }
}
