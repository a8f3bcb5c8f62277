using System;
using System.Collections.Generic;
using UnityEngine;

// In the namespace Zenvelin (not Zenvelin.Helpers) so that every Zenvelin.* file sees these,
// also files that do not import Zenvelin.Helpers (e.g. Inventory).
namespace Zenvelin
{
    /// <summary>
    /// Extension methods for lists, arrays and sequences. The NonAlloc variants avoid LINQ's enumerator allocations.
    /// </summary>
    public static class ListExtensions
    {
        public static void AddIfNotContained<T>(this List<T> list, T item)
        {
            if (!list.Contains(item))
                list.Add(item);
        }

        /// <summary>
        /// Inserts item before the first element e for which compare(item, e) &gt; 0, else appends.
        /// </summary>
        public static void InsertOrderedNonAlloc<T>(this List<T> list, T item, Func<T, T, int> compare)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (compare(item, list[i]) > 0)
                {
                    list.Insert(i, item);
                    return;
                }
            }
            list.Add(item);
        }

        /// <summary>Removes the first element (if any).</summary>
        public static void RemoveFirst<T>(this List<T> list)
        {
            if (list.Count > 0)
                list.RemoveAt(0);
        }

        /// <summary>Shuffles in place (Fisher-Yates).</summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        /// <summary>The first element matching the predicate, or default if none does.</summary>
        public static T FirstNonAlloc<T>(this IList<T> list, Func<T, bool> predicate)
        {
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (predicate(list[i]))
                        return list[i];
                }
            }
            return default(T);
        }

        public static T FirstOrDefaultNonAlloc<T>(this IList<T> list)
        {
            return list != null && list.Count > 0 ? list[0] : default(T);
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        public static Vector3 Average(this IList<Vector3> vectors)
        {
            if (vectors == null || vectors.Count == 0)
                return Vector3.zero;
            Vector3 sum = Vector3.zero;
            for (int i = 0; i < vectors.Count; i++)
                sum += vectors[i];
            return sum / vectors.Count;
        }
    }
}
