/*
 * One-dimensional array variable without history, built on the current-plus-backup base. It passes
 * a single length, so the base creates plain T[] arrays, and it adds the typed indexer, the length
 * and the element fill that the base calls when a non-default DefaultValue is set.
 */
namespace PowerLanguage {
	using System;

	/// <summary>One dimensional array. Doesn't posess history buffer. Used for calculations in 
	/// intermediate result, comparison with previous value etc.</summary>
	public sealed class ArraySimple<T> : ArraySimpleAbstract<T>, IArray<T>, IArraySeries<T> {
		/// <summary>Constructor</summary>
		/// <param name="master">Master variable which is responsible for this variable</param>
		/// <param name="length">Array length</param>
		public ArraySimple(IStudyControl master, int length)
			: this(master, 0, length) {
		} // ArraySimple

		/// <summary>Constructor</summary>
		/// <param name="master">Master variable which is responsible for this variable</param>
		/// <param name="dataStream">Datastream</param>
		/// <param name="length">Array length</param>
		public ArraySimple(IStudyControl master, int dataStream, int length)
			: base(master, dataStream, length) {
		} // ArraySimple

		/// <summary>Get current value of the array's element with the index barsAgo or set value</summary>
		/// <param name="barsAgo">Bar's raw shift (like [0], [1],...,[Length-1])</param>
		/// <returns>Result type</returns>
		public T[] this[int barsAgo] {
			// The cast holds because Array.CreateInstance with one length builds a zero-based T[].
			// The returned array is the live current buffer, so element writes change the variable
			// directly.
			get { return (T[])base[barsAgo]; }
		}

        /// <summary>Fill all function buffers by defailt value</summary>
        /// <param name="defaultVal">Default value</param>
		protected override void fill_values(Array arr, T defaultVal) {
			// Length is read from the current array, which has the same size as either array the
			// base passes in, since both were created from the same lengths.
			for (int i = 0; i < Length; ++i)
				arr.SetValue(defaultVal, i);
		} // fill_values

		/// <summary>Array length</summary>
		public int Length {
			get { return this[0].Length; }
		}
	} // ArraySimple
} // PowerLanguage
