using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace PowerLanguage
{
    /// <summary>
    /// This is the last list of functions in EasyLanguage
    /// and available for using with Dot.NET languages.
    /// </summary>
    public static class PublicFunctions
	{
		private const double Epsilon = 1.0E-12;
        
        #region summation
        /// <summary>
        /// Adds all recent data items according Specified quantity value.
        /// </summary>
        /// <param name="seria">The recent data series.</param>
        /// <param name="length">Specified quantity value.</param>
        /// <returns>Adds all recent data items according Specified quantity value.</returns>
        public static double Summ(this ISeries<double> seria, int length, int barOffset)
        {
            double sum = 0.0;
            for (int i = 0; i < length; i++)
            {
                sum += seria[i + barOffset];
            }

            return sum;
        }
		
		/// <summary>
        /// Adds all recent data items according Specified quantity value.
        /// </summary>
        /// <param name="seria">The recent data series.</param>
        /// <param name="length">Specified quantity value.</param>
        /// <returns>Adds all recent data items according Specified quantity value.</returns>
        public static double Summation(this ISeries<double> seria, int length)
        {
            return Summ(seria, length, 0);
        }

        /// <summary>
        /// Adds all recent data items according Specified quantity value.
        /// </summary>
        /// <param name="seria">The recent data series.</param>
        /// <param name="length">Specified quantity value.</param>
        /// <returns>Adds all recent data items according Specified quantity value.</returns>
        public static double Summation(this ISeries<double> seria, int length, int barOffset)
        {
            return Summ(seria, length, barOffset);
        }
        #endregion
        #region average
        /// <summary>
        /// Adds all recent data items according Specified quantity value
        /// and divides sum by Specified quantity.
        /// </summary>
        /// <param name="seria">The recent data series.</param>
        /// <param name="length">Specified quantity value.</param>
        /// <returns>Adds all recent data items according Specified quantity value
        /// and divides sum by Specified quantity.</returns>
        public static double Average(this ISeries<double> seria, int length, int barOffset)
        {
            return (Summ(seria, length, barOffset) / length);
        }
		
		/// <summary>
        /// Adds all recent data items according Specified quantity value
        /// and divides sum by Specified quantity.
        /// </summary>
        /// <param name="seria">The recent data series.</param>
        /// <param name="length">Specified quantity value.</param>
        /// <returns>Adds all recent data items according Specified quantity value
        /// and divides sum by Specified quantity.</returns>
        public static double Average(this ISeries<double> seria, int length)
        {
            return Average(seria, length, 0);
        }

        /// <summary>
        /// Adds recent data items according Specified quantity value beginning from start position.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of bars to include in summation</param>
        /// <param name="offset">Data offset relative to 0</param>
        /// <returns>Adds recent data items according Specified quantity value beginning from start position.</returns>
        public static double SummationCustom(this ISeries<double> seria, int length, int offset)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter should be > 0.");
            }
            double sum = 0.0;
            for (int i = 0; i < length; i++)
            {
                sum += seria[i + offset];
            }

            return sum;
        }

		/// <summary>
        /// Adds recent data items according Specified quantity value beginning from start position.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of bars to include in summation</param>
        /// <returns>Adds recent data items according Specified quantity value beginning from start position.</returns>
        public static double SummationCustom(this ISeries<double> seria, int length)
        {
            return SummationCustom(seria, length, 0);
        }

        /// <summary>
        /// Adds all data items according Boolean test.
        /// </summary>
        /// <param name="ifSeria">All true values when added must
        /// equal the quantity in length parameter.</param>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of bars to include in summation</param>
        /// <param name="offset">Data offset relative to 0</param>
        public static double SummationIf(ISeries<bool> ifSeria, ISeries<double> seria, int length, int offset)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter should be > 0.");
            }
            double sum = 0.0;
            for (int i = 0; i < length; i++)
            {
                if (ifSeria[i + offset] == true)
                {
                    sum += seria[i + offset];
                }
            }

            return sum;
        }

        /// <summary>
        /// Adds all data items according Boolean test.
        /// </summary>
        /// <param name="ifSeria">All true values when added must
        /// equal the quantity in length parameter.</param>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of bars to include in summation</param>
        public static double SummationIf(ISeries<bool> ifSeria, ISeries<double> seria, int length)
        {
            return SummationIf(ifSeria, seria, length, 0);
        }

        /// <summary>
        /// Adds recent data items according Specified quantity value beginning from start position.
        /// Divides sum by Specified quantity.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of bars to include in summation</param>
        /// <param name="offset">Data offset relative to 0</param>
        /// <returns>Adds recent data items according Specified quantity value beginning from start position.
        /// Divides sum by Specified quantity.</returns>
        public static double AverageCustom(this ISeries<double> seria, int length, int offset)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter should be > 0.");
            }
            return SummationCustom(seria, length, offset) / length;
        }

        /// <summary>
        /// Adds recent data items according Specified quantity value beginning from start position.
        /// Divides sum by Specified quantity.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of bars to include in summation.</param>
        /// <returns>Adds recent data items according Specified quantity value beginning from start position.
        /// Divides sum by Specified quantity.</returns>
        public static double AverageCustom(this ISeries<double> seria, int length)
        {
            return AverageCustom(seria, length, 0);
        }

        /// <summary>
        /// Adds recent data items according Specified quantity value beginning from start position.
        /// Divides sum by Specified quantity.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of bars to include in summation.</param>
        /// <param name="offset">Data offset relative to 0</param>
        /// <returns>Adds recent data items according Specified quantity value beginning from start position.
        /// Divides sum by Specified quantity.</returns>
        public static double WAverageCustom(this ISeries<double> seria, int length, int offset)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter should be > 0.");
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", "Parameter should be > 0.");
            }
            double sum = 0.0;
            for (int i = offset; i < length + offset; i++)
            {
                sum += (length - (i - offset)) * seria[i];
            }

            return sum / ((Convert.ToDouble(length + 1)) * length * 0.5);
        }

        /// <summary>
        /// Adds recent data items according Specified quantity value beginning from start position.
        /// Divides sum by Specified quantity.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of bars to include in summation.</param>
        /// <returns>Adds recent data items according Specified quantity value beginning from start position.
        /// Divides sum by Specified quantity.</returns>
        public static double WAverageCustom(this ISeries<double> seria, int length)
        {
            return WAverageCustom(seria, length, 0);
        }
        #endregion
        #region highest, lowest values
        /// <summary>
        /// Highest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="barOffset">Offset within series of most extreme value
        /// relative to 0-th index</param>
        /// <param name="barsback">Attempt to use most extreme value as of this bar ago.</param>
        /// <returns>Highest value found during a period.</returns>
        public static double Highest(this ISeries<double> seria, int length, out int barOffset, int barsback)
        {
            double result = seria[barsback];
            barOffset = barsback;
            for (int i = barsback; i < (barsback + length); i++)
            {
                if (result < seria[i])
                {
                    result = seria[i];
                    barOffset = i;
                }
            }
            return result;
        }

        /// <summary>
        /// Highest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="barsback">Attempt to use most extreme value as of this bar ago.</param>
        /// <returns>Highest value found during a period.</returns>
        public static double Highest(this ISeries<double> seria, int length, int barsback)
        {
            return Highest(seria, length, out _, barsback);
        }

        /// <summary>
        /// Highest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="barOffset">Offset within series of most extreme value
        /// relative to 0-th index</param>
        /// <returns>Highest value found during a period.</returns>
        public static double Highest(this ISeries<double> seria, int length, out int barOffset)
        {
            return Highest(seria, length, out barOffset, 0);
        }

        /// <summary>
        /// Highest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <returns>Highest value found during a period.</returns>
        public static double Highest(this ISeries<double> seria, int length)
        {
            return Highest(seria, length, out _);
        }

        /// <summary>
        /// Lowest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="barOffset">Offset within series of most extreme value
        /// relative to 0-th index</param>
        /// <returns>Lowest value found during a period.</returns>
        public static double Lowest(this ISeries<double> seria, int length, out int barOffset)
        {
            return Lowest(seria, length, out barOffset, 0);
        }

        /// <summary>
        /// Lowest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="barOffset">Offset within series of most extreme value
        /// relative to 0-th index</param>
        /// <param name="barsback">Attempt to use most extreme value as of this bar ago.</param>
        /// <returns>Lowest value found during a period.</returns>
        public static double Lowest(this ISeries<double> seria, int length, out int barOffset, int barsback)
        {
            double result = seria[barsback];
            barOffset = barsback;
            for (int i = barsback + 1; i < (barsback + length); i++)
            {
                if (result > seria[i])
                {
                    result = seria[i];
                    barOffset = i;
                }
            }
            return result;
        }

        /// <summary>
        /// Lowest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="barsback">Attempt to use most extreme value as of this bar ago.</param>
        /// <returns>Lowest value found during a period.</returns>
        public static double Lowest(this ISeries<double> seria, int length, int barsback)
        {
            return Lowest(seria, length, out _, barsback);
        }

        /// <summary>
        /// Lowest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <returns>Lowest value found during a period.</returns>
        public static double Lowest(this ISeries<double> seria, int length)
        {
            return Lowest(seria, length, out _);
        }
        #endregion
        #region crosses
        /// <summary>
        /// Returns true if series1 crosses over series2.
        /// </summary>
        /// <typeparam name="T">Series type.</typeparam>
        /// <param name="seria1">The series 1.</param>
        /// <param name="seria2">The series 2.</param>
        /// <param name="maxLookBack">Maximum number of bars reviewed for a cross.</param>
        /// <param name="comparator">The custom comparator.</param>
        /// <returns>Returns true if series1 crosses over series2</returns>
        public static bool Crosses<T>(this ISeries<T> seria1, ISeries<T> seria2, int maxLookBack, 
            IComparer<T> comparator)
        {
            if (comparator.Compare(seria1[0], seria2[0]) > 0)
            {
                for (int i = 1; i <= maxLookBack; i++)
                {
                    if (comparator.Compare(seria1[i], seria2[i]) < 0)
                    {
                        return true;
                    } 
                    else if (comparator.Compare(seria1[i], seria2[i]) != 0)
                    {
                        return false;
                    }
                }
            }
            return false;
        }

		/// <summary>
        /// Returns true if series1 crosses over series2.
        /// </summary>
        /// <typeparam name="T">Series type.</typeparam>
        /// <param name="seria1">The series 1.</param>
        /// <param name="val">The value to compare.</param>
        /// <param name="maxLookBack">Maximum number of bars reviewed for a cross.</param>
        /// <param name="comparator">The custom comparator.</param>
        /// <returns>Returns true if series1 crosses over series2</returns>
        public static bool Crosses<T>(this ISeries<T> seria1, T val, int maxLookBack, 
            IComparer<T> comparator)
        {
            if (comparator.Compare(seria1[0], val) > 0)
            {
                for (int i = 1; i <= maxLookBack; i++)
                {
                    if (comparator.Compare(seria1[i], val) < 0)
                    {
                        return true;
                    } 
                    else if (comparator.Compare(seria1[i], val) != 0)
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if series1 crosses under series2.
        /// </summary>
        /// <param name="seria1">The seria1.</param>
        /// <param name="seria2">The seria2.</param>
        /// <param name="maxLookBack">Maximum number of bars reviewed for a cross.</param>
        /// <returns>Returns true if series1 crosses under series2</returns>
        public static bool CrossesUnder(this ISeries<double> seria1, ISeries<double> seria2, 
            int maxLookBack)
        {
            // reverse evaluation of values
            return Crosses(seria1, seria2, maxLookBack, new CDoubleComparerRev());
        }

		/// <summary>
        /// Returns true if series1 crosses under series2.
        /// </summary>
        /// <param name="seria">The seria.</param>
        /// <param name="value">The compared value.</param>
        /// <param name="maxLookBack">Maximum number of bars reviewed for a cross.</param>
        /// <returns>Returns true if series1 crosses under series2</returns>
        public static bool CrossesUnder(this ISeries<double> seria, double value, int maxLookBack)
        {
            // reverse evaluation of values
            return Crosses(seria, value, maxLookBack, new CDoubleComparerRev());
        }

        /// <summary>
        /// Returns true if series1 crosses over series2.
        /// </summary>
        /// <param name="seria1">The series 1</param>
        /// <param name="seria2">The series 2</param>
        /// <param name="maxLookBack">Maximum number of bars reviewed for a cross.</param>
        /// <returns>Returns true if series1 crosses over series2.</returns>
        public static bool CrossesOver(this ISeries<double> seria1, ISeries<double> seria2,
            int maxLookBack)
        {
            return Crosses(seria1, seria2, maxLookBack, new CDoubleComparer());
        }
		
		/// <summary>
        /// Returns true if series1 crosses over series2.
        /// </summary>
        /// <param name="seria">The seria.</param>
        /// <param name="value">The compared value.</param>
        /// <param name="maxLookBack">Maximum number of bars reviewed for a cross.</param>
        /// <returns>Returns true if series1 crosses over series2.</returns>
        public static bool CrossesOver(this ISeries<double> seria, double value, int maxLookBack)
        {
            return Crosses(seria, value, maxLookBack, new CDoubleComparer());
        }

		/// <summary>
        /// Returns true if series1 crosses under series2.
        /// <para>By default the value of key word <b>BarsBackSCross</b> is <b>20</b>,
        /// but could be changed through the parameter <b>maxLookBack</b> of 
        /// the declared study.</para>
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="seria1">The series 1</param>
        /// <param name="seria2">The series 2</param>
        /// <returns>Returns true if series1 crosses under series2.</returns>
        public static bool CrossesUnder(this IStudy _this, ISeries<double> seria1, ISeries<double> seria2)
        {
            int i = _this.ExecInfo.MaxBarsBack;
			
			return Crosses(seria1, seria2, (i < 20 ? i : 20), new CDoubleComparerRev());
        }

		/// <summary>
        /// Returns true if series1 crosses under series2.
        /// <para>By default the value of key word <b>BarsBackSCross</b> is <b>20</b>,
        /// but could be changed through the parameter <b>maxLookBack</b> of 
        /// the declared study.</para>
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="seria">The seria.</param>
        /// <param name="value">The compared value.</param>
        /// <returns>Returns true if series1 crosses under series2.</returns>
        public static bool CrossesUnder(this IStudy _this, ISeries<double> seria, double value)
        {
            int i = _this.ExecInfo.MaxBarsBack;
			
			return Crosses(seria, value, (i < 20 ? i : 20), new CDoubleComparerRev());
        }

        /// <summary>
        /// Returns true if series1 crosses over series2.
        /// <para>By default the value of key word <b>BarsBackSCross</b> is <b>20</b>,
        /// but could be changed through the parameter <b>maxLookBack</b> of 
        /// the declared study.</para>
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="seria1">The series 1</param>
        /// <param name="seria2">The series 2</param>
        /// <returns>Returns true if series1 crosses over series2.</returns>
        public static bool CrossesOver(this IStudy _this, ISeries<double> seria1, ISeries<double> seria2)
        {
			int i = _this.ExecInfo.MaxBarsBack;
			
            return Crosses(seria1, seria2, (i < 20 ? i : 20), new CDoubleComparer());
        }

		/// <summary>
        /// Returns true if series1 crosses over series2.
        /// <para>By default the value of key word <b>BarsBackSCross</b> is <b>20</b>,
        /// but could be changed through the parameter <b>maxLookBack</b> of 
        /// the declared study.</para>
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="seria">The series 1</param>
        /// <param name="value">The compared value.</param>
        /// <returns>Returns true if series1 crosses over series2.</returns>
        public static bool CrossesOver(this IStudy _this, ISeries<double> seria, double value)
        {
            int i = _this.ExecInfo.MaxBarsBack;
			
            return Crosses(seria, value, (i < 20 ? i : 20), new CDoubleComparer());
        }
        #endregion
        #region variance, standard deviation
        /// <summary>
        /// Variance on a portion of the data series.
        /// </summary>
        /// <param name="prices">The data series</param>
        /// <param name="length">Portion of the series</param>
        /// <param name="dataType">0 for sample data, 1 for population data</param>
        /// <returns>Variance on a portion of the data series</returns>
        public static double VarianceCustom(this ISeries<double> prices, int length, int dataType)
        {
            int denomVar = (dataType == 1 ? length : length - 1);
            if (denomVar <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter should be > 1.");
            }
            double average = prices.AverageCustom(length);
            double variance = 0.0;
            for (int indx = 0; indx < length; indx++)
            {
                variance += Math.Pow((prices[indx] - average), 2.0);
            }
            return variance / denomVar;
        }

        /// <summary>
        /// Returns the sum of values from an double array.
        /// </summary>
        /// <param name="prices">The array of doubles.</param>
        /// <param name="length">Length of the array.</param>
        /// <returns>Returns the sum of values from an double array.</returns>
        public static double SummCustom(this double[] prices, int length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter should be > 1.");
            }
            double sum = prices[0];
            for (int indx = 1; indx < length; indx++)
            {
                sum += prices[indx];
            }
            return sum;
        }

        /// <summary>
        /// Returns the sum of values from an double array and divides by length.
        /// </summary>
        /// <param name="prices">The array of doubles.</param>
        /// <param name="length">Length of the array.</param>
        /// <returns>Returns the sum of values from an double array and divides by length.</returns>
        public static double AverageCustom(this double[] prices, int length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter should be > 1.");
            }
            return prices.SummCustom(length) / length;
        }

        /// <summary>
        /// Variance on an entire data series.
        /// </summary>
        /// <param name="prices">The prices data series</param>
        /// <param name="length">Portion of the series</param>
        /// <param name="dataType">0 for sample data, 1 for population data</param>
        /// <returns>Variance on an entire data series</returns>
        public static double VarianceCustom(this double[] prices, int length, int dataType)
        {
            int denomVar = (dataType == 1 ? length : length - 1);
            if (denomVar <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter should be > 1.");
            }
            double average = prices.AverageCustom(length);
            double variance = 0.0;
            for (int indx = 0; indx < length; indx++)
            {
                variance += Math.Pow((prices[indx] - average), 2.0);
            }
            return variance / denomVar;
        }

		/// <summary>
        /// Standard deviation on an entire data series.
        /// </summary>
        /// <param name="prices">The prices data series</param>
        /// <param name="length">Portion of the series</param>
        /// <param name="dataType">0 for sample data, 1 for population data</param>
        /// <returns>Standard deviation on an entire data series</returns>
        public static double StandardDeviationCustom(this ISeries<double> prices, int length, int dataType)
        {
            return Math.Sqrt(prices.VarianceCustom(length, dataType));
        }
		
		/// <summary>
        /// Standard deviation on an entire data series.
        /// </summary>
        /// <param name="prices">The prices data series</param>
        /// <param name="length">Portion of the series</param>
        /// <param name="dataType">0 for sample data, 1 for population data</param>
        /// <returns>Standard deviation on an entire data series</returns>
        public static double StandardDeviationCustom(this double[] prices, int length, int dataType)
        {
            return Math.Sqrt(prices.VarianceCustom(length, dataType));
        }

        /// <summary>
        /// Bollinger Band on an entire data series.
        /// </summary>
        /// <param name="prices">The prices data series</param>
        /// <param name="length">Portion of the series</param>
        /// <param name="numDevs">The number of standard deviations</param>
        /// <returns>Bollinger Band on an entire data series.</returns>
        public static double BollingerBandCustom(this ISeries<double> prices, int length, double numDevs)
        {
            return prices.AverageCustom(length) 
                + (numDevs * prices.StandardDeviationCustom(length, 1));
        }
        #endregion
        #region ulcer index
        /// <summary>
        /// Returns the Ulcer Index for a given period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <returns>The Ulcer Index for a given period.</returns>
        public static double UlcerIndex(this ISeries<double> seria, int length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter should be > 0.");
            }
            double maxPrice = seria[length - 1];
            if (maxPrice == 0)
            {
                return 0;
            }
            double sumSquares = 0.0;
            for (int i = length - 2; i >= 0; i--)
            {
                if (maxPrice > seria[i])
                {
                    sumSquares += Math.Pow((maxPrice - seria[i]) / maxPrice * 100, 2.0);
                }
                else
                {
                    maxPrice = seria[i];
                }
            }
            return Math.Sqrt(sumSquares / length);
        }
        #endregion
        #region linear regression
        /// <summary>
        /// Computes the least squares best fit linear regression and returns the point target bar away.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="targetBar">The bar with which to compute the linear regression value.</param>
        /// <param name="slope">Slope value of the regression line</param>
        /// <param name="angle">Angle of the regression line in radians</param>
        /// <param name="offset">Data offset relative to 0</param>
        /// <param name="intercept">Intercept value of the regression line</param>
        /// <returns>The point target bar away from the linear regression curve.</returns>
        public static double LinearRegCustom(this ISeries<double> seria, int length, int targetBar, int offset, ref double slope, ref double angle, ref double intercept)
        {
            if (length < 2)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter should be > 1.");
            }
            double A1 = length * (length - 1) * 0.5;
            double A2 = length * (length - 1) * (2 * length - 1) / 6.0;
            double divisor = (Math.Pow(A1, 2.0) - (length * A2));
            double term1 = 0.0;
            for (int i = 0; i < length; i++)
            {
                term1 += i * seria[i + offset];
            }
            double sumY = seria.SummationCustom(length, offset);
            slope = ((length * term1) - (A1 * sumY)) / divisor;
            angle = Math.Atan(slope);
            intercept = (sumY - (slope * A1)) / length;
            double result = intercept
                 + slope * ((Convert.ToDouble(length) - 1) + offset - targetBar);
            return result;
        }

        /// <summary>
        /// Computes the least squares best fit linear regression and returns the point target bar away.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="targetBar">The bar with which to compute the linear regression value.</param>
        /// <param name="slope">Slope value of the regression line</param>
        /// <param name="angle">Angle of the regression line in radians</param>
        /// <param name="intercept">Intercept value of the regression line</param>
        /// <returns>The point target bar away from the linear regression curve.</returns>
        public static double LinearRegCustom(this ISeries<double> seria, int length, int targetBar, ref double slope, ref double angle, ref double intercept)
        {
            return LinearRegCustom(seria, length, targetBar, 0, ref slope, ref angle, ref intercept);
        }

        /// <summary>
        /// Computes the standard error for least squares regression line and returns the error.
        /// </summary>
        /// <param name="seria">The data series.</param>
        /// <param name="length">Quantity of periods</param>
        /// <returns>The standard error for least squares regression line.</returns>
        public static double StandardError(this ISeries<double> seria, int length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter should be > 0.");
            }
            if (length < 3)
            {
                return 0.0;
            }
            double midpoint = (length - 1) * 0.5;
            double midPrices = seria.AverageCustom(length);
            double sumXSqr = 0.0;
            double sumYSqr = 0.0;
            double sumXY = 0.0;
            for (int indx = 0; indx < length; indx++)
            {
                double xDiff = indx - midpoint;
                double yDiff = seria[indx] - midPrices;
                sumXSqr += Math.Pow(xDiff, 2.0);
                sumYSqr += Math.Pow(yDiff, 2.0);
                sumXY += (xDiff * yDiff);
            }
            double standardError = (sumYSqr - (Math.Pow(sumXY, 2.0) / sumXSqr)) / (length - 2);
            if (standardError > 0.0)
            {
                return Math.Sqrt(standardError);
            }
            else
            {
                return 0.0;
            }
        }
        #endregion
        #region extremums with index
        /// <summary>
        /// Highest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="offset">Data offset relative to 0</param>
        /// <param name="extremeBar">Offset within series of most extreme bar relative to 0-th index</param>
        /// <param name="comparator">The comparator.</param>
        /// <returns>Highest value found during a period.</returns>
        public static T Extremum<T>(this ISeries<T> seria1, int length, int offset,
            IComparer<T> comparator, ref int extremeBar)
        {
            if (length + offset <= 0)
            {
                throw new ArgumentOutOfRangeException("length", "Parameter should be > 0.");
            }
            int barOffset = offset;
            T result = seria1[offset];
            for (int indx = 1 + offset; indx < length + offset; indx++)
            {
                if (comparator.Compare(seria1[indx], result) > 0)
                {
                    result = seria1[indx];
                    barOffset = indx;
                }
            }
            extremeBar = barOffset;
            return result;
        }

        /// <summary>
        /// Highest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="offset">Data offset relative to 0</param>
        /// <param name="extremeBar">Offset within series of most extreme bar relative to 0-th index</param>
        /// <returns>Highest value found during a period.</returns>
        public static double ExtremeHigh(this ISeries<double> seria, int length, int offset,
            ref int extremeBar)
        {
            // we need an ascending comparator
            return Extremum(seria, length, offset, new CComparer<double>(), ref extremeBar);
        }

        /// <summary>
        /// Highest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="extremeBar">Offset within series of most extreme bar relative to 0-th index</param>
        /// <returns>Highest value found during a period.</returns>
        public static double ExtremeHigh(this ISeries<double> seria, int length, ref int extremeBar)
        {
            return ExtremeHigh(seria, length, 0, ref extremeBar);
        }

        /// <summary>
        /// Lowest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="offset">Data offset relative to 0</param>
        /// <param name="extremeBar">Offset within series of most extreme bar relative to 0-th index</param>
        /// <returns>Lowest value found during a period.</returns>
        public static double ExtremeLow(this ISeries<double> seria, int length, int offset,
            ref int extremeBar)
        {
            // we need a descending comparator
            return Extremum(seria, length, offset, new CComparerReverse<double>(), ref extremeBar);
        }

        /// <summary>
        /// Lowest value found during a period.
        /// </summary>
        /// <param name="seria">The data series</param>
        /// <param name="length">Quantity of periods</param>
        /// <param name="extremeBar">Offset within series of most extreme value relative to 0-th index</param>
        /// <returns>Lowest value found during a period.</returns>
        public static double ExtremeLow(this ISeries<double> seria, int length, ref int extremeBar)
        {
            return ExtremeLow(seria, length, 0, ref extremeBar);
        }
        #endregion
        #region pivots
        /// <summary>
        /// Identifies a pivot or trough using the Zig-Zag method.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="seria">The series data.</param>
        /// <param name="length">The number of bars to evaluate through.</param>
        /// <param name="leftStrength">The number of bars that must have lower values than
        /// the current bar.</param>
        /// <param name="rightStrength">The number of bars after the current bar that must
        /// have lower values than the pivot.</param>
        /// <param name="instance">The ordinal pivot to find (1st, 2nd).</param>
        /// <param name="offset">Data offset relative to 0</param>
        /// <param name="comparator">The custom comparator</param>
        /// <param name="pivotPrice">Price at the point of the pivot.</param>
        /// <param name="pivotBar">Bar at the pivot.</param>
        /// <returns>
        /// Return 1 if a pivot is found, -1 if no pivot or some other unexpected flow.
        /// </returns>
        public static int Pivot<T>(this IStudy tech, ISeries<T> seria, int length, int leftStrength, 
            int rightStrength, int instance, int offset, IComparer<T> comparator, 
            ref T pivotPrice, ref int pivotBar)
        {
            int pivots = 0;
            bool found = false;
            pivotPrice = default;

            int indx = rightStrength;
            while (!found && indx < length)
            {
                pivotPrice = seria[indx + offset];
                bool isPivot = true;
                // check the left side
                int indxTest = indx + 1;
                while (isPivot && indxTest - indx <= leftStrength)
                {
                    if (comparator.Compare(pivotPrice, seria[indxTest + offset]) < 0)
                    {
                        isPivot = false;
                        break;
                    }
                    indxTest++;
                }
                // check the right side
                indxTest = indx - 1;
                while (isPivot && (indx - indxTest) <= rightStrength)
                {
                    if (comparator.Compare(pivotPrice, seria[indxTest + offset]) <= 0)
                    {
                        isPivot = false;
                        break;
                    }
                    indxTest--;
                }
                // if still pivot then increment our ordinality
                if (isPivot)
                {
                    pivots++;
                }
                // if we've found the instance of pivot we're looking for then break out of the loop
                if (pivots == instance)
                {
                    found = true;
                    break;
                }
                indx++;
            }
            int result = -1;
            pivotBar = -1;
            if (found)
            {
                pivotBar = indx + offset + tech.ExecInfo.ExecOffset;
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// Identifies a pivot or trough using the Zig-Zag method.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="seria">The series data.</param>
        /// <param name="barsLookBack">The number of bars to look back to determine a pivot.</param>
        /// <param name="leftStrength">The number of bars that must have lower values than
        /// the current bar.</param>
        /// <param name="rightStrength">The number of bars after the current bar that must
        /// have lower values than the pivot.</param>
        /// <param name="instance">The ordinal pivot to find (1st, 2nd).</param>
        /// <param name="offset">Data offset relative to 0</param>
        /// <param name="highLow">Is false then look for a pivot bottom, otherwise look for a pivot top.</param>
        /// <param name="pivotPrice">Price at the point of the pivot.</param>
        /// <param name="pivotBar">Bar ago at the pivot.</param>
        /// <returns>
        /// Return 1 if a pivot is found, -1 if no pivot or some other unexpected flow.
        /// </returns>
        public static int Pivot<T>(this IStudy tech, ISeries<T> seria, int barsLookBack,
            int leftStrength, int rightStrength, int instance, int offset, bool highLow,
            ref T pivotPrice, ref int pivotBar) where T : IComparable
        {
            IComparer<T> comparator;
			
			comparator = (highLow ? (IComparer<T>)new CComparer<T>() : (IComparer<T>)new CComparerReverse<T>());
            return tech.Pivot(seria, barsLookBack, leftStrength, rightStrength, instance,
                offset, comparator, ref pivotPrice, ref pivotBar);
        }

        /// <summary>
        /// Identifies a pivot top using the Zig-Zag method.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="seria">The series data.</param>
        /// <param name="barsLookBack">The number of bars to look back to determine a pivot.</param>
        /// <param name="leftStrength">The number of bars that must have lower values than
        /// the current bar.</param>
        /// <param name="rightStrength">The number of bars after the current bar that must
        /// have lower values than the pivot.</param>
        /// <param name="instance">The ordinal pivot to find (1st, 2nd).</param>
        /// <param name="offset">Data offset relative to 0</param>
        /// <param name="pivotBar">Bar ago at the pivot. Unlike the <paramref name="tech"/>
        /// method that has the same OUT parameter, this one is 0 based. The 0 value indicates
        /// the current bar.</param>
        /// <returns>Return pivot price if a pivot is found, -1 if no pivot or some other unexpected flow.
        /// </returns>
        public static double PivotHigh(this IStudy tech, ISeries<double> seria, int barsLookBack, int leftStrength,
            int rightStrength, int instance, int offset, ref int pivotBar)
        {
            var pivotPrice = 0.0;
            var retCode = tech.Pivot(seria, barsLookBack, leftStrength, rightStrength, instance, offset,
                new CComparer<double>(), ref pivotPrice, ref pivotBar);
            return (retCode > 0 ? pivotPrice : -1.0);
        }

        /// <summary>
        /// Identifies a pivot top using the Zig-Zag method.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="seria">The series data.</param>
        /// <param name="barsLookBack">The number of bars to look back to determine a pivot.</param>
        /// <param name="leftStrength">The number of bars that must have lower values than
        /// the current bar.</param>
        /// <param name="rightStrength">The number of bars after the current bar that must
        /// have lower values than the pivot.</param>
        /// <param name="instance">The ordinal pivot to find (1st, 2nd).</param>
        /// <param name="pivotBar">Bar at the pivot. Unlike the <paramref name="tech"/>
        /// method that has the same OUT parameter, this one is 0 based. The 0 value indicates
        /// the current bar.</param>
        /// <returns>Return pivot price if a pivot is found, -1 if no pivot or some other unexpected flow.
        /// </returns>
        public static double PivotHigh(this IStudy tech, ISeries<double> seria, int barsLookBack,
            int leftStrength, int rightStrength, int instance, ref int pivotBar)
        {
            return tech.PivotHigh(seria, barsLookBack, leftStrength, rightStrength, instance, 0, ref pivotBar);
        }

        /// <summary>
        /// Identifies a pivot bottom using the Zig-Zag method.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="seria">The series data.</param>
        /// <param name="barsLookBack">The number of bars to look back to determine a pivot.</param>
        /// <param name="leftStrength">The number of bars that must have lower values than
        /// the current bar.</param>
        /// <param name="rightStrength">The number of bars after the current bar that must
        /// have lower values than the pivot.</param>
        /// <param name="instance">The ordinal pivot to find (1st, 2nd).</param>
        /// <param name="offset">Data offset relative to 0</param>
        /// <param name="pivotBar">Bar ago at the pivot. Unlike the <paramref name="tech"/>
        /// method that has the same OUT parameter, this one is 0 based. The 0 value indicates
        /// the current bar.</param>
        /// <returns>Return pivot price if a pivot is found, -1 if no pivot or some other unexpected flow.
        /// </returns>
        public static double PivotLow(this IStudy tech, ISeries<double> seria, int barsLookBack, int leftStrength,
            int rightStrength, int instance, int offset, ref int pivotBar)
        {
            var pivotPrice = 0.0;
            var retCode = tech.Pivot(seria, barsLookBack, leftStrength, rightStrength, instance, offset,
                new CComparerReverse<double>(), ref pivotPrice, ref pivotBar);
            return (retCode > 0 ? pivotPrice : -1.0);
        }

        /// <summary>
        /// Identifies a pivot bottom using the Zig-Zag method.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="seria">The series data.</param>
        /// <param name="barsLookBack">The number of bars to look back to determine a pivot.</param>
        /// <param name="leftStrength">The number of bars that must have lower values than
        /// the current bar.</param>
        /// <param name="rightStrength">The number of bars after the current bar that must
        /// have lower values than the pivot.</param>
        /// <param name="instance">The ordinal pivot to find (1st, 2nd).</param>
        /// <param name="pivotBar">Bar at the pivot. Unlike the <paramref name="tech"/>
        /// method that has the same OUT parameter, this one is 0 based. The 0 value indicates
        /// the current bar.</param>
        /// <returns>Return pivot price if a pivot is found, -1 if no pivot or some other unexpected flow.
        /// </returns>
        public static double PivotLow(this IStudy tech, ISeries<double> seria, int barsLookBack,
            int leftStrength, int rightStrength, int instance, ref int pivotBar)
        {
            return tech.PivotLow(seria, barsLookBack, leftStrength, rightStrength, instance, 0, ref pivotBar);
        }
        #endregion
        #region misc hidden functions
        /// <summary>
        /// Records the current ratio of two series.
        /// </summary>
        /// <param name="_src">The data.</param>
        /// <param name="_dst">The destination repository.</param>
        /// <param name="_count">The maximum number of records to data mine.</param>
        /// <param name="_initial_value">The ratio initial value.</param>
        public static void CummRatio(double[] _src, double[] _dst, int _count, double _initial_value)
        {
            double cumm = _initial_value;

            for (int i = 0; i < _count; i++)
            {
                _dst[i] = 0 != cumm ? _src[i] / Math.Abs(cumm) : 0;
                cumm += _src[i];
            }
        }

        /// <summary>
        /// Calculate the variance.
        /// </summary>
        /// <param name="prices">The prices.</param>
        /// <returns>Value of the calculated variance.</returns>
        public static double Variance(this double[] prices)
        {
            var realMean = prices.Average();
            var temp = 0d;
            for (int i = 0; i < prices.Length; i++)
            {
                temp += Math.Pow(prices[i] - realMean, 2);
            }
            var result = temp/prices.Length;
            return result;
        }

        /// <summary>
        /// Standard deviation.This uses the population Standard deviation, use N - 1 as denominator if the data represents a sample
        /// </summary>
        /// <param name="prices">The prices.</param>
        /// <returns>The standard deviation.</returns>
        public static double StandardDeviation(this double[] prices)
        {
            var variance = prices.Variance();
            return variance > 0 ? Math.Sqrt(variance) : 0.0;
        }
        #endregion
        #region strategy functions

        private static ITrade FirstTrade(this IStrategy tech, int pos_ago)
		{
			IMarketPosition marketPosition = tech.GetPosition(pos_ago);

            IROList<ITrade> patrades = marketPosition.ClosedTrades;

            if (patrades.Count == 0)
            {
                patrades = marketPosition.OpenTrades;

            }	
			
            if (patrades.Count == 0)
            {
                return null;
            }
			
            return patrades[0];
		}
		
        /// <summary>
        /// Number of bars available since the entry of current position or position specified.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <param name="pos_ago">Position index</param>
        /// <returns>Number of bars available since the entry of current position or position specified.</returns>
        public static int BarsSinceEntry(this IStrategy tech, int pos_ago)
        {
            ITrade trade = tech.FirstTrade(pos_ago);

            if (trade == null)
            {
                return 0;
            }

            return tech.Bars.CurrentBar - trade.EntryOrder.BarNumber;
        }

        /// <summary>
        /// Number of bars available since the entry of current position or position specified.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>Number of bars available since the entry of current position or position specified.</returns>
        public static int BarsSinceEntry(this IStrategy tech)
        {
            return tech.BarsSinceEntry(0);
        }

        /// <summary>
        /// The number of bars since the last exit from a position.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <param name="pos_ago">Position index.</param>
        /// <returns>The number of bars since the last exit from a position.</returns>
        public static int BarsSinceExit(this IStrategy tech, int pos_ago)
        {
            ITrade trade = tech.FirstTrade(pos_ago);

            if (trade == null)
            {
                return 0;
            }

            if (trade.ExitOrder == null)
            {
                return 0;
            }

            return tech.Bars.CurrentBar - trade.ExitOrder.BarNumber;
        }

        /// <summary>
        /// The number of bars since the last exit from a position.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>The number of bars since the last exit from a position.</returns>
        public static int BarsSinceExit(this IStrategy tech)
        {
            return tech.BarsSinceExit(0);
        }

        /// <summary>
        /// The number of dollars per contract, net of commissions, at the time the
        /// current position was most profitable.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <param name="pos_ago">Position index.</param>
        /// <returns>The number of dollars per contract, net of commissions, at the time the
        /// current position was most profitable.</returns>
		public static double ContractProfit(this IStrategy tech, int pos_ago)
		{
            IMarketPosition position = tech.GetPosition(pos_ago);
			
		    return position.ProfitPerContract;
        }

        /// <summary>
        /// The number of dollars per contract, net of commissions, at the time the
        /// current position was most profitable.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>The number of dollars per contract, net of commissions, at the time the
        /// current position was most profitable.</returns>
		public static double ContractProfit(this IStrategy tech)
        {
            return tech.ContractProfit(0);
        }

        /// <summary>
        /// Number of the open positions for the most recent signal.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>Number of the open positions for the most recent signal.</returns>
		public static int CurrentEntries(this IStrategy tech)
		{
            return tech.CurrentPosition.OpenTrades.Count;
        }
												
        /// <summary>
        /// Timestamp of when an open position was entered or a position was closed.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <param name="pos_ago">Position index.</param>
        /// <returns>Timestamp of when an open position was entered or a position was closed</returns>
        public static DateTime EntryTime(this IStrategy tech, int pos_ago)
        {
            ITrade trade = tech.FirstTrade(pos_ago);

            if (trade == null)
            {
                return DateTime.MinValue;
            }

            return trade.EntryOrder.Time;
        }

        /// <summary>
        /// Timestamp of when an open position was entered or a position was closed.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>Timestamp of when an open position was entered or a position was closed</returns>
        public static DateTime EntryTime(this IStrategy tech)
		{
            return tech.EntryTime(0);
        }


        /// <summary>
        /// Price at which the a position was entered relative to the current size of a
        /// pyramided position, or the price at which a pyramided position  was entered
        /// relative to the prices of all previous entries.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <param name="pos_ago">Position index.</param>
        /// <returns>Price at which the a position was entered relative to the current size of a
        /// pyramided position, or the price at which a pyramided position  was entered
        /// relative to the prices of all previous entries.</returns>
        public static double EntryPrice(this IStrategy tech, int pos_ago)
        {
            ITrade trade = tech.FirstTrade(pos_ago);

            if (trade == null)
            {
                return 0.0;
            }

            return trade.EntryOrder.Price;
        }

		/// <summary>
        /// Price at which the a position was entered relative to the current size of a
        /// pyramided position, or the price at which a pyramided position  was entered
        /// relative to the prices of all previous entries.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>Price at which the a position was entered relative to the current size of a
        /// pyramided position, or the price at which a pyramided position  was entered
        /// relative to the prices of all previous entries.</returns>
        public static double EntryPrice(this IStrategy tech)
		{
            return tech.EntryPrice(0);
        }


        /// <summary>
        /// The timestamp of when a position was closed and not reversed.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <param name="pos_ago">Position index.</param>
        /// <returns>The timestamp of when a position was closed and not reversed.</returns>
        public static DateTime ExitTime(this IStrategy tech, int pos_ago)
        {
            ITrade trade = tech.FirstTrade(pos_ago);

            if (trade == null)
            {
                return DateTime.MinValue;
            }

            if (trade.ExitOrder == null)
            {
                return DateTime.MinValue;
            }

            return trade.ExitOrder.Time;
        }

        /// <summary>
        /// The timestamp of when a position was closed and not reversed.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>The timestamp of when a position was closed and not reversed.</returns>
        public static DateTime ExitTime(this IStrategy tech)
        {
            return tech.ExitTime(0);
        }


        /// <summary>
        /// The price at which a position was closed and not reversed.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <param name="pos_ago">Position index.</param>
        /// <returns>The price at which a position was closed and not reversed.</returns>
        public static double ExitPrice(this IStrategy tech, int pos_ago)
        {
            ITrade trade = tech.FirstTrade(pos_ago);

            if (trade == null)
            {
                return 0.0;
            }

            if (trade.ExitOrder == null)
            {
                return 0.0;
            }

            return trade.ExitOrder.Price;
        }

		/// <summary>
        /// The price at which a position was closed and not reversed.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>The price at which a position was closed and not reversed.</returns>
        public static double ExitPrice(this IStrategy tech)
		{
            return tech.ExitPrice(0);
        }


        /// <summary>
        /// Maximum number of times a long or short position can be pyramided using
        /// successive buy to open or sell to open orders.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <param name="pos_ago">Position index.</param>
        /// <returns>Maximum number of times a long or short position can be pyramided using
        /// successive buy to open or sell to open orders.</returns>
		public static int MaxEntries(this IStrategy tech, int pos_ago)
		{
            IMarketPosition position = tech.GetPosition(pos_ago);
            return (position.OpenTrades.Count + position.ClosedTrades.Count);
        }

		/// <summary>
        /// Maximum number of times a long or short position can be pyramided using
        /// successive buy to open or sell to open orders.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>Maximum number of times a long or short position can be pyramided using
        /// successive buy to open or sell to open orders.</returns>
		public static int MaxEntries(this IStrategy tech)
		{
            return tech.MaxEntries(0);
        }


        /// <summary>
        /// Maximum number of positions. 
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>Maximum number of positions.</returns>
		public static int MaxPositionsAgo(this IStrategy tech)
		{
            return tech.Positions.Count;
        }


        /// <summary>
        /// Largest dollar amount of loss sustained while a position was on the books.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <param name="pos_ago">Position index.</param>
        /// <returns>Largest dollar amount of loss sustained while a position was on the books.</returns>
		public static double MaxPositionLoss(this IStrategy tech, int pos_ago)
		{
            return tech.GetPosition(pos_ago).MaxDrawDown;
		}
				
		/// <summary>
        /// Largest dollar amount of loss sustained while a position was on the books.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>Largest dollar amount of loss sustained while a position was on the books.</returns>
		public static double MaxPositionLoss(this IStrategy tech)
		{
            return tech.MaxPositionLoss(0);
		}    
								
										
        /// <summary>
        /// Largest dollar amount of profit attained while a position was on the books.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <param name="pos_ago">Position index.</param>
        /// <returns>Largest dollar amount of profit attained while a position was on the books.</returns>
		public static double MaxPositionProfit(this IStrategy tech, int pos_ago)
		{
            return tech.GetPosition(pos_ago).MaxRunUp;
		}
		
				
		/// <summary>
        /// Largest dollar amount of profit attained while a position was on the books.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>Largest dollar amount of profit attained while a position was on the books.</returns>
        public static double MaxPositionProfit(this IStrategy tech)
		{
            return tech.MaxPositionProfit(0);
        }


        /// <summary>
        /// Profit of an open position, net of commissions.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>Profit of an open position, net of commissions.</returns>
		public static double OpenPositionProfit(this IStrategy tech)
		{
            return tech.CurrentPosition.Profit;
        }


        /// <summary>
        /// Dollar profit of an entire position, net of commissions, including reversals.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <param name="pos_ago">Position index.</param>
        /// <returns>Dollar profit of an entire position, net of commissions, including reversals.</returns>
		public static double PositionProfit(this IStrategy tech, int pos_ago)
		{
            return tech.GetPosition(pos_ago).Profit;
		}		
				
		/// <summary>
        /// Dollar profit of an entire position, net of commissions, including reversals.
        /// </summary>
        /// <param name="tech">Self reference to function owner.</param>
        /// <returns>Dollar profit of an entire position, net of commissions, including reversals.</returns>
        public static double PositionProfit(this IStrategy tech)
		{
            return tech.PositionProfit(0);
		}
		
		private static IMarketPosition GetPosition(this IStrategy tech, int pos_ago)
		{
            IMarketPosition pos = tech.Positions[pos_ago];

            return pos;
        }
        #endregion
        #region iff functions
        /// <summary>
        /// Determines if a condition relating to a variable or constant is true and returns a 
        /// specified value if it is, or returns a different value if it is not.
        /// </summary>
        /// <param name="condition">Boolean result of left and right hand operands.</param>
        /// <param name="trueVal">Value to return if the condition is true.</param>
        /// <param name="falseVal">Value to return if the condition is false.</param>
        /// <returns>Return left hand value if condition is true, otherwise right hand value.</returns>
        public static T Iff<T>(bool condition, T trueVal, T falseVal)
		{
			return (condition ? trueVal : falseVal);
		}
      
        /// <summary>
        /// Determines if a condition relating to a variable or constant is true and returns a 
        /// specified value if it is, or returns a different value if it is not.
        /// </summary>
        /// <param name="condition">Boolean result of left and right hand operands.</param>
        /// <param name="trueVal">Value to return if the condition is true.</param>
        /// <param name="falseVal">Value to return if the condition is false.</param>
        /// <returns>Return left hand value if condition is true, otherwise right hand value.</returns>
        public static T IffLogic<T>(bool condition, T trueVal, T falseVal)
		{
			return Iff(condition, trueVal, falseVal);
		}
        #endregion
        #region misc functions
        internal static double TrueRangeCustom(double high, double low, double closePrev)
        {
            double trhigh = high;
            double trlow = low;

            // TrueHigh
            if (closePrev > trhigh)
            {
                trhigh = closePrev;
            }
            // TrueLow
            else if (closePrev < trlow)
            {
                trlow = closePrev;
            }

            // TrueRange
            return trhigh - trlow;
        }

        /// <summary>
        /// Returns true range given a high, low and close at a specific offset.
        /// </summary>
        /// <param name="high">The high series</param>
        /// <param name="low">The low series</param>
        /// <param name="close">The close series</param>
        /// <param name="offset">Data offset relative to 0</param>
        /// <returns>The next true range value comparing high, low and the close from the 
        /// previous bar given an offset.</returns>
        public static double TrueRangeCustom(this ISeries<double> high, ISeries<double> low,
            ISeries<double> close, int offset)
        {
            double closePrev = close[offset + 1];
            return TrueRangeCustom(high[offset], low[offset], closePrev);
        }

        /// <summary>
        /// Returns true range given a high, low and close.
        /// </summary>
        /// <param name="high">The high series</param>
        /// <param name="low">The low series</param>
        /// <param name="close">The close series</param>
        /// <returns>The next true range value comparing high, low and the close from the 
        /// previous bar.</returns>
        public static double TrueRangeCustom(this ISeries<double> high, ISeries<double> low, 
            ISeries<double> close)
        {
            return TrueRangeCustom(high, low, close, 0);
        }

        /// <summary>
        /// Returns true range on the current data stream.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <returns>True range on the current data stream</returns>
        public static double TrueRange(this IStudy _this)
        {
            return _this.TrueRange(0);
        }

        /// <summary>
        /// Returns true range on the current data stream.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="barsback">True range as of this bar ago</param>
        /// <returns>True range on the current data stream</returns>
        public static double TrueRange(this IStudy _this, int barsback)
        {
            return _this.TrueRange(barsback, 0);
        }

        /// <summary>
        /// Returns true range either on the primary data stream or the specified data stream.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="barsback">True range as of this bar ago</param>
        /// <param name="datastream">Index of data stream to use for calculation of true range.</param>
        /// <returns>True range either on the primary data stream or the specified data stream</returns>
        public static double TrueRange(this IStudy _this, int barsback, int datastream)
        {
            IInstrument bars = (datastream == 0 ? _this.Bars : _this.BarsOfData(datastream));
            return bars.High.TrueRangeCustom(bars.Low, bars.Close, barsback);
        }

        /// <summary>
        /// Returns instance of ISeries{double} object representing true range for
        /// current data stream.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <returns>Instance of ISeries{double} object representing true range for
        /// current data stream.</returns>
        public static ISeries<double> TrueRangeSeries(this IStudy _this)
        {
            return new Lambda<double>(_this.TrueRange);
        }

        /// <summary>
        /// Returns instance of ISeries{double} object representing true range for
        /// current data stream.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="bb">True range as of this bar ago.</param>
        /// <returns>Instance of ISeries{double} object representing true range for
        /// current data stream.</returns>
        public static ISeries<double> TrueRangeSeries(this IStudy _this, int bb)
        {
            return new Lambda<double>(delegate(int _bb)
            {
                return _this.TrueRange(_bb + bb);
            });
        }

        /// <summary>
        /// Returns instance of ISeries{double} object representing true range for specified
        /// data stream.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <param name="bb">True range as of this bar ago.</param>
        /// <param name="datastream">Index of data stream to use for calculation of true range.</param>
        /// <returns>Instance of ISeries{double} object representing true range for specified
        /// data stream.</returns>
        public static ISeries<double> TrueRangeSeries(this IStudy _this, int bb, int datastream)
        {
            return new Lambda<double>(delegate(int _bb)
            {
                return _this.TrueRange(_bb + bb, datastream);
            });
        }

        /// <summary>
        /// Returns the session time of the next bar already visible to the script but not yet
        /// executed.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <returns>The session time of the next bar already visible to the script but not yet
        /// executed.</returns>
        public static DateTime TimeNextBar(this ISeriesSymbolData _this)
        {
            return _this.Time[-1];
        }

        /// <summary>
        /// Returns the open price of the bar already visible to the script but not yet
        /// executed.
        /// </summary>
        /// <param name="_this">Self reference to function owner.</param>
        /// <returns>The open price of the bar already visible to the script but not yet
        /// executed.</returns>
        public static double OpenNextBar(this ISeriesSymbolData _this)
        {
            return _this.Open[-1];
        }

        /// <summary>
        /// Codes "raises" a run time error at run time of the study.
        /// Example:
        /// if something bad
        ///   myStudy.PublicFunctions.RaiseRunTimeError("My runtime error!");
        /// </summary>
        /// <param name="message">Message of the runtime error.</param>
        /// <returns>Returns this string for informative purposes only for compilation.</returns>
        public static string RaiseRunTimeError(string message)
        {
            throw new StudyRuntimeException(message);
        }

        /// <summary>
        /// Calculates the gradient color value based on variation around baseline value
        /// with two colors: left and right.
        /// </summary>
        /// <param name="val">The current value.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="lcolor">The left hand color, associated with <paramref name="max"/>
        /// parameter.</param>
        /// <param name="rcolor">The left hand color, associated with <paramref name="min"/>
        /// parameter.</param>
        /// <returns>Returns color based on value that is between two colors with an offset.
        /// If value goes below minimum value, min value color will be assigned,
        /// the same way for max.</returns>
        public static System.Drawing.Color GradientColor(double val, double min, double max,
            System.Drawing.Color lcolor, System.Drawing.Color rcolor)
        {
            if (val < min)
            {
                val = min;
            }
            if (val > max)
            {
                val = max;
            }
            var lred = lcolor.R; var lgreen = lcolor.G; var lblue = lcolor.B;
            var rred = rcolor.R; var rgreen = rcolor.G; var rblue = rcolor.B;
			
			return System.Drawing.Color.FromArgb(255,
                ((int)((val - min) / (max - min) * (rred - lred)) + lred) % 256,
                ((int)((val - min) / (max - min) * (rgreen - lgreen)) + lgreen) % 256,
                ((int)((val - min) / (max - min) * (rblue - lblue)) + lblue) % 256);
        }
        #endregion
        #region Min, Max
        public static double Min(double firstArg, params double[] args)
		{
			double min = firstArg;
			for (int indx = 0; indx < args.Length; indx++)
			{
				if (args[indx] < min)
				{
					min = args[indx];
				}
			}
			return min;
		}
		
		public static double Max(double firstArg, params double[] args)
		{
			double max = firstArg;
			for (int indx = 0; indx < args.Length; indx++)
			{
				if (args[indx] > max)
				{
					max = args[indx];
				}
			}
			return max;
		}
		
		public static double Avg(double firstArg, params double[] args)
		{
			double avg = firstArg;
			for (int indx = 0; indx < args.Length; indx++)
			{
				avg += args[indx];
			}
			return avg / (args.Length + 1);
		}
        #endregion
        #region Double Funcs
        public static bool DoubleLess(double lval, double rval)
        {
            if (lval - rval < -Epsilon)
            {
                return true;
            }
            return false;
        }
        
        public static bool DoubleGreater(double lval, double rval)
        {
            if (lval - rval > Epsilon)
            {
                return true;
            }
            return false;
        }
        
        public static bool DoubleLessEquals(double lval, double rval)
        {
            return DoubleLess(lval, rval) || !DoubleGreater(lval, rval);
        }
        
        public static bool DoubleGreaterEquals(double lval, double rval)
        {
            return DoubleGreater(lval, rval) || !DoubleLess(lval, rval);
        }
        
        public static bool DoubleEquals(double lval, double rval)
        {
            return !DoubleLess(lval, rval) && !DoubleGreater(lval, rval);
        }
        #endregion
        #region Resolution extensions
        /// <summary>
        /// Determines whether the specified resolution describes a resolution based on day data.
        /// </summary>
        /// <param name="resolution">The resolution.</param>
        /// <returns><c>true</c> if the specified resolution describes a resolution based on day data; 
        /// otherwise, <c>false</c>.</returns>
        public static bool IsDayBased(this EResolution resolution)
        {
            return (EResolution.Day == resolution || EResolution.Week == resolution
                || EResolution.Month == resolution || EResolution.Quarter == resolution
                || EResolution.Year == resolution);
        }
        #endregion
        #region nested classes
        /// <summary>
        /// Comparer for objects of type IComparable.
        /// </summary>
        /// <typeparam name="T">Type of object deriving from IComparable.</typeparam>
        public sealed class CComparer<T> : Comparer<T> where T : IComparable
        {
            /// <summary>
            /// Performs a comparison of two objects of the same type.
            /// </summary>
            /// <param name="x">First type value.</param>
            /// <param name="y">Second type value.</param>
            /// <returns>Value indicating order of the values being compared.
            /// Less than zero, first is less than the other.
            /// Zero, they are equal.
            /// Greater than zero, first is greater than the other.</returns>
            public override int Compare(T x, T y)
            {
                return x.CompareTo(y);
            }
        }

        /// <summary>
        /// Custom comparer for comparing double values.
        /// </summary>
        public class CDoubleComparer : IComparer<double>
        {
            /// <summary>
            /// Compares the two double values.
            /// </summary>
            /// <param name="x">The x value</param>
            /// <param name="y">The y value.</param>
            /// <returns>1 if x is greater than y, -1 if y is greater than x, 0 it they're equal.</returns>
            public int Compare(double x, double y)
            {
                if (DoubleLess(x, y))
                {
                    return -1;
                }
                else if (DoubleGreater(x, y))
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Custom comparer for reversing the evaluation of double values.
        /// </summary>
        public class CDoubleComparerRev : IComparer<double>
        {
            /// <summary>
            /// Compares the two double values with reversed evaluation.
            /// </summary>
            /// <param name="x">The x value</param>
            /// <param name="y">The y value.</param>
            /// <returns>1 if x is less than y, -1 if y is less than x, 0 it they're equal.</returns>
            public int Compare(double x, double y)
            {
                if (DoubleLess(x, y))
                {
                    return 1;
                }
                else if (DoubleGreater(x, y))
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Comparer for objects of type IComparable
        /// but evaluating in reverse order.
        /// </summary>
        /// <typeparam name="T">Type of object deriving from IComparable.</typeparam>
        public sealed class CComparerReverse<T> : Comparer<T> where T : IComparable
        {
            /// <summary>
            /// Performs a comparison of two objects of the same type.
            /// </summary>
            /// <param name="x">First type value.</param>
            /// <param name="y">Second type value.</param>
            /// <returns>Value indicating order of the values being compared.
            /// Greater than zero, first is less than the other.
            /// Zero, they are equal.
            /// Less than zero, first is greater than the other.</returns>
            public override int Compare(T x, T y)
            {
                return -(x.CompareTo(y));
            }
        }
        #endregion
    }
}
