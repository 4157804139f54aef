/*
 * Base for array variables with history: one array per buffer slot. The number of slots, and the
 * slot used for each barsAgo, come from the Indexator that the master returns for the variable's
 * data stream. The constructor only records the shape and registers the object. Initialize
 * allocates the slots, after which CloseBar and Recovery copy one slot into another at the indices
 * the Indexator supplies. A DefaultValue set before Initialize is kept and applied when the slots
 * are created.
 */
namespace PowerLanguage {
	using System;
	using PowerLanguage.Function;

	/// <summary>Base class for different variables with history buffer</summary>
	/// <typeparam name="T">Type of values</typeparam>
	public abstract class ArraySeriesAbstract<T> : IVariablesControl {
		readonly IStudyControl m_master;			// Master variable
		readonly int m_dataStream;				// Datastream
		Array[] m_values;			// Array's values
		readonly int[] m_lengths;		// Array's lengths
		T m_default;					// Default value

		/// <summary>Complete array by default values</summary>
		/// <param name="arr">Array</param>
		/// <param name="defaultVal">Default value</param>
		protected abstract void fill_values(Array arr, T defaultVal);

		/// <summary>Get current array</summary>
		/// <param name="barsAgo">Bars back</param>
		/// <returns>Result array</returns>
		protected Array this[int barsAgo] {
			// barsAgo is translated to a slot index by the Indexator, not used directly. This
			// requires Initialize to have allocated m_values first.
			get { return m_values[Indexer[barsAgo]]; }
		}

		/// <summary>Indexator of this variable</summary>
		Indexator Indexer {
			// Fetched from the master on every access rather than stored, so it always matches
			// what the master currently returns for this data stream.
			get { return m_master.GetIndexer(m_dataStream); }
		} // Indexer

		/// <summary>Constructor</summary>
		/// <param name="master">Master Variable which is responsible for its variable</param>
		/// <param name="dataStream">Datastream</param>
		/// <param name="lengths">Array of lengths for different dimensions</param>
		protected ArraySeriesAbstract(IStudyControl master, int dataStream, params int[] lengths) {
            m_master = master;
            m_dataStream = dataStream;
            m_lengths = lengths;
			m_master.AddVariable(this, m_dataStream);
		} // ArraySeriesAbstract

		/// <summary>Actual type according to a new indexator, except for
		/// text and value variable from standard library</summary>
		void IVariablesControl.Initialize() {
			// Every slot gets a fresh array of the recorded shape, so running Initialize again
			// discards all earlier contents.
			m_values = new Array[Indexer.BufferSize];
			for (int i = 0; i < m_values.Length; ++i)
				m_values[i] = Array.CreateInstance(typeof(T), m_lengths);
			set_initial_values();
		}

		void set_initial_values() {
			// Before Initialize there are no slots, so a default set at that point is only stored
			// here and is applied later by Initialize.
			if (Equals(null, m_values))
				return;
			for (int i = 0; i < m_values.Length; ++i)
				if (!Equals(null, m_default) && !m_default.Equals(default(T)))
					fill_values(m_values[i], m_default);
				else
					m_values[i].Initialize();
		} // set_initial_values

		/// <summary>Save the current result into the next buffer</summary>
		void IVariablesControl.CloseBar() {
			int lastInd, curInd;
			Indexer.CloseBarIndexes(out lastInd, out curInd);
			// Copies the contents of slot lastInd into slot curInd; which slots these are is
			// decided entirely by the Indexator.
			Array.Copy(m_values[lastInd], m_values[curInd], m_values[lastInd].Length);
		} // CloseBar

		/// <summary>Return an array to the previous state</summary>
		void IVariablesControl.Recovery() {
			int lastInd, curInd;
			Indexer.RecoveryIndexes(out lastInd, out curInd);
			Array.Copy(m_values[lastInd], m_values[curInd], m_values[lastInd].Length);
		} // Recovery

		/// <summary>Set default values for this array</summary>
		public T DefaultValue {
			set {
				m_default = value;
				set_initial_values();
			}
		} // DefaultValue

	} // ArraySeriesAbstract
} // PowerLanguage
