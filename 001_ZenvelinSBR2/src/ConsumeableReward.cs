/*
 * Holds an ordered list of MechanicAmount entries that are handed out one at a time from the
 * front. The constructor keeps the list it is given, and AddConsumeable creates a list if there is
 * none. HasConsumeables asks whether any amount is positive, while ConsumeOneConsumeable then
 * removes the first entry whatever its own amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class ConsumeableReward
    {
        public List<MechanicAmount> Consumeables;

        /// <summary>
        /// ToList makes a new list from the params array, so the stored list is never the array
        /// itself.
        /// </summary>
        public ConsumeableReward(params MechanicAmount[] consumeables) : this(consumeables.ToList())
        {
        }

        public ConsumeableReward(List<MechanicAmount> consumeables)
        {
            // Keeps the caller's list, so adds and removals here also change it.
            this.Consumeables = consumeables;
        }

        public int Count()
        {
            // Counts every entry, including those with zero amounts, unlike HasConsumeables.
            return Consumeables.Count;
        }

        public void AddConsumeable(Mechanic mechanic, int amount)
        {
            AddConsumeable(new MechanicAmount(mechanic, amount));
        }
        
        public void AddConsumeable(MechanicAmount mechanicAmount)
        {
            if (Consumeables == null)
                Consumeables = new List<MechanicAmount>();

            Consumeables.Add(mechanicAmount);
        }

        public bool HasConsumeables()
        {
            if (Consumeables != null && Consumeables.Count > 0)
            {
                for (int i = 0; i < Consumeables.Count; i++)
                {
                    // Returns at the first positive amount. A list holding only zero or negative
                    // amounts reports false.
                    if (Consumeables[i].Amount > 0)
                        return true;
                }
            }

            return false;
        }

        public MechanicAmount ConsumeOneConsumeable()
        {
            if (HasConsumeables())
            {
                // Takes the head entry even if its amount is zero, as long as some later entry is
                // positive.
                var consumeable = Consumeables[0];
                Consumeables.RemoveAt(0);
                return consumeable;
            }

            // If nothing positive is left, returns a default MechanicAmount and leaves the list
            // unchanged.
            return default;
        }

        public ConsumeableReward Copy()
        {
            var copy = new ConsumeableReward(new MechanicAmount[] { });

            foreach (var item in Consumeables)
            {
                copy.AddConsumeable(item);
            }

            return copy;
        }
        
        public void Clear()
        {
            if (Consumeables != null)
                Consumeables.Clear();
        }

        public override string ToString()
        {
            string str = "ConsumeableReward: ";
            if (Consumeables != null && Consumeables.Count() > 0)
            {
                foreach (var consumeable in Consumeables)
                {
                    str += " " + consumeable + ",";
                }
                // Cuts off the comma after the last entry, so "ConsumeableReward:  a, b," becomes
                // "ConsumeableReward:  a, b".
                str = str.Substring(0, str.Length - 1);
            }
            else
            {
                str += "none";
            }

            return str;
        }
    }
}
