using System;
using System.Collections.Generic;

namespace PowerLanguage
{
    /// <summary>
    /// General algorithms that can be applied to different data structures. 
    /// </summary>
    public static class Algorithms
    {
        /// <summary>
        /// Searches the entire sorted <see cref="IList{T}" /> for an element using the specified comparer and returns
        /// the zero-based index of the element.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the elements of the list.
        /// </typeparam>
        /// <param name="array">
        /// The sorted list to be searched.
        /// </param>
        /// <param name="value">
        /// The value to locate.
        /// </param>
        /// <param name="comparer">
        /// The comparer implementation to use when comparing elements.
        /// </param>
        /// <returns>
        /// The zero-based index of <paramref name="value"/> in the sorted <see cref="IList{T}"/>, if <paramref name="value"/> is found; 
        /// otherwise, the index of the next element that is larger than  <paramref name="value"/> 
        /// or, if there is no larger element, the <see cref="ICollection{T}.Count"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="array"/> is null.
        /// </exception>
        public static int BinarySearch<T>(IList<T> array, T value, Comparison<T> comparer)
        {
            if (object.ReferenceEquals(null, array))
            {
                throw new ArgumentNullException("array");
            }

            if (object.ReferenceEquals(null, comparer))
            {
                throw new ArgumentNullException("comparer");
            }

            return BinarySearch(array, 0, array.Count, value, comparer);
        }

        /// <summary>
        /// Searches a range of elements in a sorted <see cref="IList{T}" /> for an element using the specified comparer and
        /// returns the zero-based index of the element.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the elements of the list
        /// </typeparam>
        /// <param name="array">
        /// The sorted list to be searched.
        /// </param>
        /// <param name="index">
        /// The zero-based starting index of the range to search.
        /// </param>
        /// <param name="length">
        /// The length of the range to search.
        /// </param>
        /// <param name="value">
        /// The value to locate.
        /// </param>
        /// <param name="comparer">
        /// The comparer implementation to use when comparing elements.
        /// </param>
        /// <returns>
        /// The zero-based index of <paramref name="value"/> in the sorted <see cref="IList{T}"/>, if <paramref name="value"/> is found; 
        /// otherwise, the index of the next element that is larger than  <paramref name="value"/> 
        /// or, if there is no larger element, the index just past the end of the range.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="array"/> is null.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="index"/> is less than 0 or <paramref name="length"/> is less then 0.
        /// </exception>
        public static int BinarySearch<T>(IList<T> array, int index, int length, T value, Comparison<T> comparer)
        {
            if (object.ReferenceEquals(null, array))
            {
                throw new ArgumentNullException("array");
            }

            if (index < 0
                || length < 0)
            {
                throw new ArgumentOutOfRangeException(index < 0 ? "index" : "length");
            }

            if (array.Count - index < length)
            {
                throw new ArgumentException();
            }

            if (object.ReferenceEquals(null, comparer))
            {
                throw new ArgumentNullException("comparer");
            }

            int beg = index;
            int end = index + length - 1;
            while (beg <= end)
            {
                int m = beg + ((end - beg) >> 1);
                int r = comparer(array[m], value);
                if (r == 0)
                {
                    return m;
                }

                if (r < 0)
                {
                    beg = m + 1;
                }
                else
                {
                    end = m - 1;
                }
            }

            return beg;
        }
    }
}
