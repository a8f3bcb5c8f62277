using System.Collections.Generic;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// Keeps the last MaxCount values (older ones drop out on Enqueue) and their average, which is
    /// recalculated by UpdateAverage.
    /// </summary>
    public class FloatAverageQueue
    {
        public int MaxCount;
        protected Queue<float> values;
        protected float average;

        public FloatAverageQueue(int maxCount)
        {
            MaxCount = maxCount;
            values = new Queue<float>(maxCount);
        }

        public void Enqueue(float value)
        {
            values.Enqueue(value);
            while (values.Count > MaxCount && values.Count > 0)
                values.Dequeue();
        }

        public void UpdateAverage()
        {
            float sum = 0f;
            foreach (var v in values)
                sum += v;
            average = values.Count > 0 ? sum / values.Count : 0f;
        }

        /// <summary>
        /// The average as of the last UpdateAverage.
        /// </summary>
        public float Average()
        {
            return average;
        }
    }
}
