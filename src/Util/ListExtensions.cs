/*
 * Adds an in-place random shuffle for any IList, drawing from one shared Random.
 */
using System;
using System.Collections.Generic;

namespace Shadowsocks.Util
{
    public static class ListExtensions
    {
        private static readonly Random random = new Random();

        // Reorders the list in place at random (Fisher-Yates).
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // j ranges over 0..i, so an element may stay where it is; for three items, i takes
                // 2 and then 1.
                int j = random.Next(i + 1);
                T temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }
    }
}
