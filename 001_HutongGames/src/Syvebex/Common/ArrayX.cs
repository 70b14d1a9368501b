/*
 * Small array helpers: a null-or-empty check, linear and pairwise searches that compare untyped
 * elements with object.Equals, and an in-place shuffle driven by Unity's random generator.
 */
using UnityEngine;

namespace Syvebex.Common
{
    public static class ArrayX
    {
        public static bool IsNullOrEmpty(System.Array array)
        {
            return array == null || array.Length == 0;
        }

        public static bool Contains(this System.Array array, object value)
        {
            var totalCount = array.Length;
            // Walks from the last index down to 0; the pre-decrement means an empty array never
            // enters the loop and returns false.
            while (0 <= --totalCount)
            {
                if (Equals(array.GetValue(totalCount), value))
                    return true;
            }

            return false;
        }

        public static bool HasDuplicates(this System.Array array)
        {
            var totalCount = array.Length;
            while (0 <= --totalCount)
            {
                var subTotalCount = array.Length;
                while (0 <= --subTotalCount)
                {
                    // Checks every ordered pair of distinct indices, so each pair is compared
                    // twice and an n-element array costs about n squared Equals calls.
                    if(totalCount != subTotalCount && Equals(array.GetValue(totalCount), array.GetValue(subTotalCount)))
                        return true;
                }
            }

            return false;
        }

        public static void Shuffle<T>(this T[] array)
        {
            var n = array.Length;
            while (1 < n)
            {
                n--;
                // The int overload excludes its upper bound, so k runs from 0 to n.
                var k = Random.Range(0, n + 1);
                var value = array[k];
                array[k] = array[n];
                array[n] = value;
            }
        }
    }
}
