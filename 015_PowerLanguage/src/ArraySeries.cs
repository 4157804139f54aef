/*
 * One-dimensional array variable with history. Every slot the base allocates is a T[] of the given
 * length, exposed through a typed indexer.
 */
namespace PowerLanguage {
	using System;

	/// <summary>One dimensional  array with history buffer</summary>
	public sealed class ArraySeries<T> : ArraySeriesAbstract<T>, IArray<T>, IArraySeries<T> {
		/// <summary>Constructor</summary>
		/// <param name="master">Master Variable which is responsible for this variable</param>
		/// <param name="length">Array length</param>
		public ArraySeries(IStudyControl master, int length)
			: this(master, 0, length) {
		} // ArraySeries

		/// <summary>Constructor</summary>
		/// <param name="master">Master Variable which is responsible for this variable</param>
		/// <param name="dataStream">Datastream</param>
		/// <param name="length">Array length</param>
		public ArraySeries(IStudyControl master, int dataStream, int length)
			: base(master, dataStream, length) {
		} // ArraySeries

		/// <summary>Get current value of the array's element with the index barsAgo or set value</summary>
		/// <param name="barsAgo">Bar's raw shift (like [0], [1],...,[Length-1])</param>
		/// <returns>Result type</returns>
		public T[] this[int barsAgo] {
			// Returns the live array stored in the slot the Indexator picks for barsAgo, so
			// element writes go straight into that slot.
			get { return (T[])base[barsAgo]; }
		}

        /// <summary>Fill all function buffers by default value</summary>
        /// <param name="defaultVal">Default value</param>
		protected override void fill_values(Array arr, T defaultVal) {
			for (int i = 0; i < Length; ++i)
				arr.SetValue(defaultVal, i);
		} // fill_values

		/// <summary>Array length</summary>
		public int Length {
			// Reads the length of the slot for barsAgo 0, so it works only after Initialize; all
			// slots share the same length.
			get { return this[0].Length; }
		}
	} // ArraySeries
} // PowerLanguage
