/*
 * A list stored as an ordered sequence of chunks, each a List<T>, exposing IList<T> and
 * ICollection over their concatenation. Every positional operation walks the chunks, subtracting
 * each chunk's count from a global index until the index lands inside one. m_size caches the
 * total, so Count needs no walk. Add fills the last chunk up to the chunk size before starting a
 * new one, while Insert and AddRange grow or append chunks without that limit. After every public
 * call no chunk is empty, which the index walks and Last rely on.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace LMAX.Common
{
    public class Deque<T> : IList<T>, ICollection
    {
        private readonly List<List<T>> m_data = new List<List<T>>();
        /// <summary>
        /// This cap is used only by Add. It is 1024 unless the one-argument constructor sets it.
        /// </summary>
        private readonly int m_chunk_size = 1024;
        /// <summary>
        /// Each mutating method keeps this equal to the sum of the chunk counts.
        /// </summary>
        private int m_size;

        public Deque(int mChunkSize)
        {
            m_chunk_size = mChunkSize;
        }

        public Deque()
        {

        }

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return m_data.SelectMany(lst => lst).GetEnumerator();
        }

        public IEnumerable<List<T>> GetChunks()
        {
            return m_data;
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            if (0 == m_data.Count)
            {
                m_data.Add(new List<T>());
            }

            // When the last chunk is full, a new one is started. For example, with a chunk size of
            // 2, adding a, b and c gives chunks [a,b][c].
            if (m_chunk_size == m_data.Last().Count)
            {
                m_data.Add(new List<T>());
            }

            m_data.Last().Add(item);
            ++m_size;
        }

        public void Clear()
        {
            m_size = 0;
            m_data.Clear();
        }

        public bool Contains(T item)
        {
            return m_data.Any(lst => lst.Contains(item));
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach (var lst in m_data)
            {
                lst.CopyTo(array, arrayIndex);
                arrayIndex += lst.Count;
            }
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);

            if( 0 <= index)
            {
                RemoveAt(index);
                return true;
            }

            return false;
        }

        #endregion

        #region ICollection Members

        public void CopyTo(Array array, int index)
        {
            foreach (var lst in m_data)
            {
                ((ICollection)lst).CopyTo(array, index);
                index += lst.Count;
            }
        }

        public int Count
        {
            get { return m_size; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public int IndexOf(T item)
        {
            int offset = 0;
            foreach (var lst in m_data)
            {
                int index = lst.IndexOf(item);
                if (0 <= index)
                {
                    return offset + index;
                }
                offset += lst.Count;
            }
            return -1;
        }

        public void Insert(int index, T item)
        {
            var lst = get_list_for_insert(ref index);
            lst.Insert(index, item);
            ++m_size;
        }

        public void RemoveAt(int index)
        {
            var lst = get_list(ref index);
            lst.RemoveAt(index);
            if (0 == lst.Count)
            {
                // Dropping the emptied chunk keeps the rule that no chunk is empty.
                m_data.Remove(lst);
            }
            --m_size;
        }

        /// <summary>
        /// Turns a global index into the chunk that holds it, rewriting index to the position
        /// inside that chunk. For example, with chunks [a,b][c] and index 2, the first chunk is
        /// skipped (2 is not below its count of 2), index becomes 0, and the second chunk is
        /// returned. An index at or past Count throws ArgumentOutOfRangeException.
        /// </summary>
        private List<T> get_list(ref int index)
        {
            foreach (var lst in m_data)
            {
                if (lst.Count > index)
                {
                    return lst;
                }
                index -= lst.Count;
            }
            throw new ArgumentOutOfRangeException("index");
        }

        /// <summary>
        /// Like get_list, but an index equal to a chunk's count selects that chunk, so the item
        /// goes at its end. With chunks [a,b][c], index 2 appends to [a,b] and index 3 (Count)
        /// appends to [c]. The chosen chunk may then exceed the chunk size.
        /// </summary>
        private List<T> get_list_for_insert(ref int index)
        {
            foreach (var lst in m_data)
            {
                if (lst.Count >= index)
                {
                    return lst;
                }
                index -= lst.Count;
            }
            // The deque is empty, so the first chunk is created here; index must be 0 for the
            // insert to succeed.
            if (0 == m_data.Count)
            {
                m_data.Add(new List<T>());
            }
            return m_data.Last();
        }
        public T this[int index]
        {
            set
            {
                List<T> lst = get_list(ref index);
                lst[index] = value;
            }
            get
            {
                var lst = get_list(ref index);
                return lst[index];
            }
        }

        #endregion

        /// <summary>
        /// The whole sequence becomes one new chunk, however large. An empty sequence adds nothing,
        /// so no empty chunk appears.
        /// </summary>
        public void AddRange(IEnumerable<T> coll)
        {
            var lst = new List<T>(coll);
            if ( 0 < lst.Count )
            {
                m_data.Add(lst);
                m_size += lst.Count;
            }
        }

        public T Last()
        {
            return m_data.Last().Last();
        }

        public void Sort(Comparison<T> func)
        {
            // Reorders whole chunks by comparing their first elements. The elements inside each
            // chunk keep their order.
            m_data.Sort((_1, _2) => func(_1.First(), _2.First()) );
        }
    }
}
