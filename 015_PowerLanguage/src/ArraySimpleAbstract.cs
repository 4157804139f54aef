/*
 * Base for array variables that keep only the current contents plus one backup copy, not a per-bar
 * history. The constructor allocates two arrays of the same shape from the given lengths and
 * registers the object with the master for a data stream. Initialize fills the current array,
 * CloseBar copies current into backup, and Recovery copies backup back, so a recovery restores the
 * contents as of the last closed bar. Subclasses supply the typed indexer and the element fill.
 */
namespace PowerLanguage {
	using System;

	/// <summary>Base class for different variable's types without history buffer. Implement iteration by BarsBack</summary>
	/// <typeparam name="T">Type of a value</typeparam>
	public abstract class ArraySimpleAbstract<T> : IVariablesControl {
		readonly IStudyControl      m_master;
		readonly Array     m_curValue;
		readonly Array     m_backupValue;
		T       m_default;

		/// <summary>Fill array by default values</summary>
		/// <param name="arr">Array</param>
		/// <param name="defaultVal">Default value</param>
		protected abstract void fill_values(Array arr, T defaultVal);

		/// <summary>Get current info</summary>
		/// <param name="barsAgo">Bars back</param>
		/// <returns>Array</returns>
		protected Array this[int barsAgo] {
			// barsAgo is ignored, so every shift returns the same current array and [1] reads
			// exactly what [0] reads.
			get { return m_curValue; }
		}

		/// <summary>Constructor</summary>
		/// <param name="master">Master variable which is responsible for its own variable</param>
		/// <param name="dataStream">Datastream</param>
		/// <param name="lengths">Array of array's lengths by different dimensions</param>
		protected ArraySimpleAbstract(IStudyControl master, int dataStream, params int[] lengths) {
			m_master = master;
			m_curValue = Array.CreateInstance(typeof(T), lengths);
			m_backupValue = Array.CreateInstance(typeof(T), lengths);

			// Registration hands this object over as IVariablesControl; Initialize, CloseBar and
			// Recovery are explicit members, reachable only through that interface.
			m_master.AddVariable(this, dataStream);
		}

		/// <summary>Update real type according to new indexator, except 
		/// text and value variables from standard library</summary>
		void IVariablesControl.Initialize() {
			set_initial_values();
		}

		void set_initial_values() {
			// Filling happens only for a non-null default that differs from default(T), so an int
			// array with default 0, or a reference-type array with default null, skips
			// fill_values.
			if (!Equals(null, m_default) && !m_default.Equals(default(T)))
				fill_values(m_curValue, m_default);
			else
				Array.Clear(m_curValue, 0, m_curValue.Length);
		}

        /// <summary>Save the current result value to the next buffer</summary>
        void IVariablesControl.CloseBar() {
			Array.Copy(m_curValue, m_backupValue, m_curValue.Length);
		}

		/// <summary>Return current buffers to last state</summary>
		void IVariablesControl.Recovery() {
			Array.Copy(m_backupValue, m_curValue, m_backupValue.Length);
		}

		/// <summary>Set default value for this array</summary>
		public T DefaultValue {
			set {
				m_default = value;
				set_initial_values();
			}
		}
	} // ArraySimpleAbstract
} // PowerLanguage
