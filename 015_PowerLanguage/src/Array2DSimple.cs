/*
 * Two-dimensional array variable without history, built on the same current-plus-backup base. It
 * passes two lengths, so the base creates T[,] arrays, and it reports each dimension by its upper
 * bound rather than its count.
 */
namespace PowerLanguage {
	using System;

	/// <summary>Second order array. Result value buffers doesn't keep, comparision with
	/// previous values etc. as well as information request to the price environment.</summary>
	public sealed class Array2DSimple<T> : ArraySimpleAbstract<T>, IArray2D<T>, IArraySeries2D<T> {
		/// <summary>Constructor</summary>
		/// <param name="master">Master variable which is responsible for its own variable</param>
		/// <param name="length1">Array's first order length</param>
		/// <param name="length2">Array's second order length</param>
		public Array2DSimple(IStudyControl master, int length1, int length2)
			: this(master, 0, length1, length2) {
		} // Array2DSimple

		/// <summary>Constructor</summary>
		/// <param name="master">Master variable which is responsible for its own variable</param>
		/// <param name="dataStream">Datastream</param>
		/// <param name="length1">Array's first order length</param>
		/// <param name="length2">Array's second order length</param>
		public Array2DSimple(IStudyControl master, int dataStream, int length1, int length2)
			: base(master, dataStream, length1, length2) {
		} // Array2DSimple

		/// <summary>Get current value of the aray's element with the index barsAgo or set value</summary>
		/// <param name="barsAgo">Bar's raw shift (like [0], [1],...,[Length-1])</param>
		/// <returns>Result type</returns>
		public T[,] this[int barsAgo] {
			// The cast holds because Array.CreateInstance with two lengths builds a zero-based
			// T[,]; the result is the live current buffer.
			get { return (T[,])base[barsAgo]; }
		}

        /// <summary>Fill all function buffers by defailt value</summary>
        /// <param name="defaultVal">Default value</param>
		protected override void fill_values(Array arr, T defaultVal) {
			// The bounds are inclusive because Length1 and Length2 are upper bounds. For a 3 by 4
			// array, i runs 0..2 and j runs 0..3, covering all 12 cells.
			for (int i = 0; i <= Length1; ++i)
				for (int j = 0; j <= Length2; ++j)
					arr.SetValue(defaultVal, i, j);
		} // fill_values

		/// <summary>Array's first order length</summary>
		public int Length1 {
			// Returns the highest index of the first dimension, one less than its length: a first
			// length of 3 gives 2, and a length of 0 gives -1.
			get { return this[0].GetUpperBound(0); }
		}

		/// <summary>Array's second order length</summary>
		public int Length2 {
			get { return this[0].GetUpperBound(1); }
		}
	} // Array2DSimple
} // PowerLanguage
