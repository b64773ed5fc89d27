/*
 * Shifts the elements of a list by one place without changing its count: [a,b,c] becomes
 * [b,c,default] after ShiftLeft and [default,a,b] after ShiftRight. An empty list throws.
 */
using System.Collections.Generic;

namespace Garmerel.Extension
{
    public static class ListExtPF
    {
        public static void ShiftLeft<T>(this List<T> list)
        {
            var listCopy = new List<T>(list);
            list[list.Count - 1] = default(T);
            for (var i = list.Count - 2; i >= 0; i--)
            {
                list[i] = listCopy[i + 1];
            }
        }

        public static void ShiftRight<T>(this List<T> list)
        {
            var listCopy = new List<T>(list);
            list[0] = default(T);
            for (var i = 1; i < list.Count; i++)
            {
                list[i] = listCopy[i - 1];
            }
        }
    }
}
