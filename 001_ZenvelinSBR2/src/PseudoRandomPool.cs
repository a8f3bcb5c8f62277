using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A shuffle bag: Draw takes a random entry out of the pool and refills it from Values once
    /// it is empty, so every value comes up as often as it is listed. Saved with the save game.
    /// </summary>
    [Serializable]
    public class PseudoRandomPool
    {
        public List<int> Values = new List<int>();
        public List<int> Pool = new List<int>();

        public PseudoRandomPool()
        {
        }

        /// <summary>
        /// Sets the values to draw from; a pool with other values starts over.
        /// </summary>
        public void SetValues(IEnumerable<int> values)
        {
            var list = values.ToList();
            if (Values == null || !Values.SequenceEqual(list))
            {
                Values = list;
                RefillPool();
            }
        }

        public void RefillPool()
        {
            Pool = Values == null ? new List<int>() : new List<int>(Values);
        }

        /// <summary>
        /// Returns -1 if there are no values.
        /// </summary>
        public int Draw()
        {
            if (Pool == null || Pool.Count == 0)
                RefillPool();
            if (Pool.Count == 0)
                return -1;

            int index = UnityEngine.Random.Range(0, Pool.Count);
            int value = Pool[index];
            Pool.RemoveAt(index);
            return value;
        }
    }
}
