/*
 * Binary search over an ascending-sorted IList using a caller-supplied Comparison. The whole-list
 * overload checks for nulls and then delegates to the range overload, which searches length
 * elements starting at index. Both return the index of a matching element. When nothing matches,
 * they return the non-negative position where the value would be inserted to keep the order.
 */
using System;
using System.Collections.Generic;

namespace LMAX.Common
{
    static public class Algorithms
    {
        static public int BinarySearch<T>(IList<T> array, T value, Comparison<T> comparer)
        {
            if(ReferenceEquals(null, array))
            {
                throw new ArgumentNullException("array");
            }
            else if (ReferenceEquals(null, comparer))
            {
                throw new ArgumentNullException("comparer");
            }
            return BinarySearch<T>(array, 0, array.Count, value, comparer);
        }
        static public int BinarySearch<T>(IList<T> array, int index, int length, T value, Comparison<T> comparer)
        {
            if (ReferenceEquals(null, array))
            {
                throw new ArgumentNullException("array");
            }
            else if (index < 0 || length < 0)
            {
                throw new ArgumentOutOfRangeException((index < 0) ? "index" : "length");
            }
            else if (array.Count - index < length)
            {
                throw new ArgumentException();
            }
            else if (ReferenceEquals(null, comparer))
            {
                throw new ArgumentNullException("comparer");
            }
            int lo = index;
            int hi = index + length - 1;

            while (lo <= hi)
            {
                // The midpoint is lo plus half the gap, so computing lo + hi can't overflow int on
                // large ranges.
                int i = lo + ((hi - lo) >> 1);
                int order = comparer(array[i], value);

                if (order == 0)
                {
                    return i;
                }
                else if (order < 0)
                {
                    lo = i + 1;
                }
                else
                {
                    hi = i - 1;
                }
            }
            // Not found, so lo is the insertion point. For example, with [1,3,5] and value 4, i=1
            // sets lo=2, then i=2 sets hi=1, and 2 is returned.
            return lo;
        }
    }
}
