using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// A queue of samples (oldest first) with a cached average. The constructor count is only the
    /// initial capacity; callers dequeue to keep their own cap.
    /// </summary>
    public class Vector2AverageQueue
    {
        protected List<Vector2> values;
        protected Vector2 average;

        public Vector2AverageQueue(int capacity)
        {
            values = new List<Vector2>(Mathf.Max(0, capacity));
        }

        public int Count => values.Count;

        /// <summary>
        /// Adds a sample; unless skipped, the cached average becomes that of all samples.
        /// </summary>
        public void Enqueue(Vector2 value, bool skipAveragePrecalculation = true)
        {
            values.Add(value);
            if (!skipAveragePrecalculation)
                UpdateAverage(values.Count);
        }

        public Vector2 Dequeue()
        {
            var first = values[0];
            values.RemoveAt(0);
            return first;
        }

        public void Clear()
        {
            values.Clear();
            average = Vector2.zero;
        }

        /// <summary>
        /// Caches the average of the newest lastN samples (all if there are fewer).
        /// </summary>
        public void UpdateAverage(int lastN)
        {
            int n = Mathf.Min(lastN, values.Count);
            var sum = Vector2.zero;
            for (int i = values.Count - n; i < values.Count; i++)
                sum += values[i];
            average = n > 0 ? sum / n : Vector2.zero;
        }

        public Vector2 Average()
        {
            return average;
        }

        /// <summary>
        /// Fills result with the newest n samples, oldest first (no new list is made).
        /// </summary>
        public void TakeLastNonAlloc(int n, ref List<Vector2> result)
        {
            if (result == null)
                result = new List<Vector2>(n);
            result.Clear();
            for (int i = Mathf.Max(0, values.Count - n); i < values.Count; i++)
                result.Add(values[i]);
        }
    }
}
