using System;
using System.Collections.Generic;

namespace LandeBex.Utilities
{
    public static class Extensions
    {
        /// <summary>
        /// Returns the position of the first element with the smallest distance, or -1 when
        /// elements is empty. Ties keep the earlier index because only a strictly smaller distance
        /// replaces it.
        /// </summary>
        public static int FindClosestIndex<T, U>(T target, IEnumerable<T> elements,
        Func<T, T, U> distanceCalculator, Func<U, bool> earlyTermination = null) where U : IComparable<U>
        {
            U lowestDistance = default(U);
            var lowestDistanceOrder = -1;
            using (var elementsEnumerator = elements.GetEnumerator())
            {
                var i = 0;
                while (elementsEnumerator.MoveNext())
                {
                    var distance = distanceCalculator(elementsEnumerator.Current, target);
                    // The -1 check accepts the first distance, so default(U) is never compared.
                    if (lowestDistanceOrder == -1 || lowestDistance.CompareTo(distance) > 0)
                    {
                        lowestDistance = distance;
                        lowestDistanceOrder = i;
                    }
                    // This is checked after every element against the best distance so far. Once
                    // it returns true, the rest of the sequence is not enumerated.
                    if (earlyTermination != null && earlyTermination(lowestDistance))
                        break;
                    i++;
                }
            }
            return lowestDistanceOrder;
        }


        public static IEnumerable<T> GetRow<T>(this T[,] array, int row)
        {
            // GetUpperBound is inclusive, hence <=. The row is read lazily, so later writes to the
            // array show up in results not yet enumerated.
            for (int i = 0; i <= array.GetUpperBound(1); ++i)
            {
                yield return array[row, i];
            }
        }

        public static IEnumerable<T> GetColumn<T>(this T[,] array, int column)
        {
            for (int i = 0; i <= array.GetUpperBound(0); ++i)
            {
                yield return array[i, column];
            }
        }
    }
}
