/*
 * Keeps point totals per Mechanic in one dictionary, and only entries above zero count as real
 * points. The list, params and two-pair constructors pass their input through AddPoints, so a
 * mechanic given more than once is summed into one entry. Queries skip entries at zero or below.
 * ConsumeOneAbility takes a whole positive entry out as AbilityData, and Copy builds a new
 * dictionary by calling AddPoints on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    [Serializable]
    public struct AbilityAmount
    {
        public Mechanic Mechanic;
        public int Amount;

        public AbilityAmount(Mechanic mechanic, int amount)
        {
            this.Mechanic = mechanic;
            this.Amount = amount;
        }
    }

    public class AbilityReward
    {
        public Dictionary<Mechanic, int> Mechanics;

        public AbilityReward()
        {
            Mechanics = new Dictionary<Mechanic, int>();
        }

        public AbilityReward(Mechanic mechanic, int points)
        {
            Mechanics = new Dictionary<Mechanic, int> { { mechanic, points } };
        }

        public AbilityReward(Mechanic mechanic0, int points0, Mechanic mechanic1, int points1)
        {
            // If both mechanics are the same, their points are merged into one entry, so (X,2,X,3)
            // gives X:5. A collection initializer with the same key twice would throw instead.
            if (mechanic0 == mechanic1)
                Mechanics = new Dictionary<Mechanic, int> { { mechanic0, points0 + points1 } };
            else
                Mechanics = new Dictionary<Mechanic, int> { { mechanic0, points0 }, { mechanic1, points1 } };
        }

        public AbilityReward(params AbilityAmount[] abilities) : this()
        {
            foreach (var ability in abilities)
            {
                AddPoints(ability.Mechanic, ability.Amount);
            }
        }

        public AbilityReward(List<AbilityAmount> abilities) : this()
        {
            if(abilities != null)
            {
                foreach (var ability in abilities)
                {
                    AddPoints(ability.Mechanic, ability.Amount);
                }
            }
        }

        /// <summary>
        /// Stores the caller's dictionary itself, so later AddPoints calls also change it. If null
        /// is passed, Mechanics stays null until AddPoints creates a new one.
        /// </summary>
        public AbilityReward(Dictionary<Mechanic, int> mechanics)
        {
            this.Mechanics = mechanics;
        }

        /// <summary>
        /// Counts mechanics, not points, and only those above zero, so {A:4, B:0} gives 1.
        /// </summary>
        public int Count()
        {
            return Mechanics
                    .Where(r => r.Value > 0)
                    .Count();
        }

        public void AddPoints(Mechanic mechanic, int points)
        {
            if (Mechanics == null)
                Mechanics = new Dictionary<Mechanic, int>();

            // Adds to an existing entry rather than replacing it. Negative points lower the total,
            // and the entry stays even at zero.
            if (Mechanics.ContainsKey(mechanic))
                Mechanics[mechanic] += points;
            else
                Mechanics.Add(mechanic, points);
        }

        public bool HasPoints()
        {
            if (Mechanics == null || Mechanics.Count <= 0)
                return false;

            // Checks the sum, so a negative entry can cancel a positive one: {A:3, B:-3} sums to 0
            // and returns false.
            return Mechanics.Sum(m => m.Value) > 0;
        }

        public bool HasPoints(Mechanic mechanic)
        {
            return Mechanics != null
                && Mechanics.ContainsKey(mechanic)
                && Mechanics[mechanic] > 0;
        }

        public int GetPoints(Mechanic mechanic)
        {
            if (HasPoints(mechanic))
                return Mechanics[mechanic];
            return 0;
        }

        public AbilityData ConsumeOneAbility()
        {
            if (HasPoints())
            {
                // A positive sum means at least one entry is above zero, so First finds one. Which
                // entry comes first follows the dictionary's enumeration order.
                var res = Mechanics.First(a=>a.Value > 0);
                var ability = new AbilityData(res.Key, res.Value);
                // The whole entry is removed, so all of that mechanic's points leave in one
                // AbilityData.
                Mechanics.Remove(res.Key);
                return ability;
            }

            // Reached when Mechanics is null, empty, or its sum is zero or below.
            throw new Exception("AbilityRewards.ConsumeOneAvility(): No points to consume found!");
        }

        public AbilityReward Copy()
        {
            var copy = new AbilityReward();

            // Every entry is copied, including those at zero or below, into a dictionary the copy
            // owns alone.
            foreach (var item in Mechanics)
            {
                copy.AddPoints(item.Key, item.Value);
            }

            return copy;
        }
        
        public void Clear()
        {
            Mechanics.Clear();
        }
    }
}
