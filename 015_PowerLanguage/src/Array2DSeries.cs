/*
 * Two-dimensional array variable with history. Every slot the base allocates is a T[,] of the two
 * given lengths, and the dimensions are reported as upper bounds.
 */
namespace PowerLanguage {
	using System;

	/// <summary>Second order array' with history buffer</summary>
	public sealed class Array2DSeries<T> : ArraySeriesAbstract<T>, IArray2D<T>, IArraySeries2D<T> {
		/// <summary>Constructor</summary>
		/// <param name="master">Master Variable which is responsible for this variable</param>
		/// <param name="length1">Array's first order length</param>
		/// <param name="length2">Array's second order length</param>
		public Array2DSeries(IStudyControl master, int length1, int length2)
			: this(master, 0, length1, length2) {
		} // Array2DSeries

		/// <summary>Constructor</summary>
		/// <param name="master">Master Variable which is responsible for this variable</param>
		/// <param name="dataStream">Datastream</param>
		/// <param name="length1">Array's first order length</param>
		/// <param name="length2">Array's second order length</param>
		public Array2DSeries(IStudyControl master, int dataStream, int length1, int length2)
			: base(master, dataStream, length1, length2) {
		} // Array2DSeries

		/// <summary>Get current value of the array's element by index or set value</summary>
		/// <param name="barsAgo">Bar's raw shift (like [0], [1],...,[Length-1])</param>
		/// <returns>Result type</returns>
		public T[,] this[int barsAgo] {
			// The cast holds because Array.CreateInstance with two lengths builds a zero-based
			// T[,] in every slot.
			get { return (T[,])base[barsAgo]; }
		}

        /// <summary>Fill all function buffers by default value</summary>
        /// <param name="defaultVal">Default value</param>
		protected override void fill_values(Array arr, T defaultVal) {
			// The loops run to the upper bounds inclusive. With lengths 2 and 5, i goes 0..1 and j
			// goes 0..4, filling all 10 cells of the slot.
			for (int i = 0; i <= Length1; ++i)
				for (int j = 0; j <= Length2; ++j)
					arr.SetValue(defaultVal, i, j);
		} // fill_values

		/// <summary>Array's first order length</summary>
		public int Length1 {
			// Upper bound of the first dimension of the slot for barsAgo 0. It is one less than
			// the length, and it needs Initialize to have run.
			get { return this[0].GetUpperBound(0); }
		}

		/// <summary>Array's second order length</summary>
		public int Length2 {
			get { return this[0].GetUpperBound(1); }
		}
	} // Array2DSeries
} // PowerLanguage
