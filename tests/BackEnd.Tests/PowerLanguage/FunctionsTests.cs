using PowerLanguage;
using Xunit;

namespace BackEnd.Tests.PowerLanguage
{
    public class FunctionsTests
    {
        // closes 10, 9, 8 ... bars ago: [0]=10, [1]=9, ...
        static readonly Lambda<double> Close = new Lambda<double>(b => 10 - b);

        [Fact]
        public void AverageOfALambdaSeries()
        {
            Assert.Equal(9.0, Close.Average(3));
            Assert.Equal(24.0, Close.Summation(3, 1));
        }
    }
}
