/*
 * Holds amounts per Resource in a dictionary that only accepts the types in validResources.
 * AddResource throws for any other type and sums repeated additions. Most queries treat entries at
 * zero or below as absent. ConsumeOneResource takes whole entries out in a fixed order: Gem, then
 * Key, then Shard, then any positive entry. Other methods scale the amounts, convert them into one
 * resource, or format them as text.
 */
using Zenvelin.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    [Serializable]
    public struct ResourceAmount
    {
        public Resource Resource;
        public int Amount;

        public ResourceAmount(Resource resource, int amount)
        {
            this.Resource = resource;
            this.Amount = amount;
        }

        public override string ToString()
        {
            // Writes the amount before the type, so an amount of 5 gives "5 " followed by the
            // resource name.
            return "" + Amount + " " + this.Resource;
        }
    }

    public class ResourceBundle
    {
        public Dictionary<Resource, int> Resources;

        /// <summary>
        /// Only these seven types may be stored. The list is static and shared by every bundle.
        /// </summary>
        protected static List<Resource> validResources = new List<Resource>() { Resource.Gem, Resource.XP, Resource.Coin, Resource.Key, Resource.Shard, Resource.Token, Resource.Chip };

        public ResourceBundle(
            int xp = 0,
            int coins = 0,
            int shards = 0,
            int gems = 0,
            int tokens = 0,
            int chips = 0,
            int keys = 0)
        {
            // Every type is added even when its amount is zero, so this constructor always leaves
            // seven keys. new ResourceBundle(coins: 10) stores Coin:10 and six zero entries.
            AddResource(Resource.XP, xp);
            AddResource(Resource.Coin, coins);
            AddResource(Resource.Shard, shards);
            AddResource(Resource.Gem, gems);
            AddResource(Resource.Token, tokens);
            AddResource(Resource.Chip, chips);
            AddResource(Resource.Key, keys);
        }

        /// <summary>
        /// Zero amounts are skipped; Resources is created empty first, so it is never null after
        /// this constructor.
        /// </summary>
        public ResourceBundle(params ResourceAmount[] res)
        {
            Resources = new Dictionary<Resource, int>();
            foreach (var r in res)
            {
                if(r.Amount != 0)
                    AddResource(r.Resource, r.Amount);
            }
        }

        public int Count()
        {
            // Counts resource types, not amounts, and only those above zero.
            return Resources
                    .Where(r => r.Value > 0)
                    .Count();
        }

        public static bool IsValidResource(Resource resource)
        {
            return validResources.Contains(resource);
        }

        public void AddResource(Resource resource, int amount)
        {
            if (!IsValidResource(resource))
            {
                // Thrown before the dictionary is touched, so a failed add changes nothing.
                throw new System.Exception("ResourceReward.AddResource(): " + resource + " is not a valid resource type.");
            }

            if (Resources == null)
                Resources = new Dictionary<Resource, int>();

            // Adds to an existing amount, so negative amounts lower it.
            if (Resources != null && Resources.ContainsKey(resource))
                Resources[resource] += amount;
            else
                Resources.Add(resource, amount);
        }

        public bool HasResources()
        {
            if (Resources == null || Resources.Count <= 0)
                return false;

            // Checks the sum, so a negative entry can cancel a positive one: {Coin:5, XP:-5}
            // returns false.
            return Resources.Sum(r => r.Value) > 0;
        }

        public bool HasResource(Resource resource)
        {
            return Resources != null
                && Resources.ContainsKey(resource)
                && Resources[resource] > 0;
        }

        public int GetResource(Resource resource)
        {
            if (HasResource(resource))
                return Resources[resource];
            return 0;
        }

        public int ConsumeResource(Resource resource)
        {
            if (HasResource(resource))
            {
                // Removes the whole entry. If the entry is missing or at zero or below, returns 0
                // and leaves it in place.
                var amount = Resources[resource];
                Resources.Remove(resource);
                return amount;
            }
            return 0;
        }

        public ResourceAmount GetFirstResource()
        {
            ResourceAmount res;
            // Gem, Key and Shard are checked first, in that order. After that comes the first
            // positive entry in the dictionary's order. The caller must make sure a positive entry
            // exists, or First throws.
            if (HasResource(Resource.Gem))
            {
                res = new ResourceAmount(Resource.Gem, Resources[Resource.Gem]);
            }
            else if (HasResource(Resource.Key))
            {
                res = new ResourceAmount(Resource.Key, Resources[Resource.Key]);
            }
            else if (HasResource(Resource.Shard))
            {
                res = new ResourceAmount(Resource.Shard, Resources[Resource.Shard]);
            }
            else
            {
                var firstRes = Resources.First(r => r.Value > 0);

                res = new ResourceAmount(firstRes.Key, firstRes.Value);
            }

            return res;
        }

        public ResourceAmount ConsumeOneResource()
        {
            if (HasResources())
            {
                var r = GetFirstResource();
                Resources.Remove(r.Resource);
                return r;
            }

            // Thrown when the sum of all amounts is not positive. A positive sum guarantees that
            // GetFirstResource finds an entry.
            throw new System.Exception("ResourceReward.ConsumeOneResource(): no more resources to consume!");
        }

        public void Multiply(float factor)
        {
            // The keys are copied to a list first, because writing values while enumerating the
            // dictionary itself can throw.
            var keys = Resources.Keys.ToList();
            foreach (var key in keys)
            {
                if (Resources[key] > 0)
                    Resources[key] = Mathf.CeilToInt(Resources[key] * factor);
            }
        }

        public int GetTotalValueInResRounded(Resource resource)
        {
            float total = 0;

            foreach (var item in Resources)
            {
                if (item.Value > 0)
                    total += Config.ConvertResource(item.Value, item.Key, resource);
            }

            // Converts each positive amount into the target resource and rounds the sum to the
            // nearest whole number, with a minimum of 1. An empty bundle, or a total of 0.4,
            // reports 1.
            return Mathf.Max(1, Mathf.RoundToInt(total));
        }

        public ResourceBundle Copy()
        {
            var copy = new ResourceBundle();

            foreach (var item in Resources)
            {
                // The copy starts with all seven types at zero and adds these amounts, so it ends
                // up with all seven keys even when this bundle has fewer.
                copy.AddResource(item.Key, item.Value);
            }

            return copy;
        }

        public void Clear()
        {
            Resources.Clear();
        }

        public List<ResourceAmount> getSortedList(bool asc)
        {
            var list = new List<ResourceAmount>();

            if (HasResources())
            {
                foreach (var item in Resources)
                {
                    if(item.Value != 0)
                        list.InsertOrderedNonAlloc(new ResourceAmount(item.Key, item.Value), (r1, r2) => { return (r2.Amount - r1.Amount) * (asc ? 1 : -1); });
                }
            }

            return list;
        }

        public string ToStringWithIcons(string delimiter, string separator = "", bool sortAscending = true, bool iconFirst = true)
        {
            string str = "";

            if (HasResources())
            {
                foreach (var itemAmount in getSortedList(sortAscending))
                {
                    str += Config.ResourceAndAmountToStringWithIcon(itemAmount.Resource, itemAmount.Amount, separator, iconFirst) + delimiter;
                }
                // Removes the last delimiter by its length. Returns an empty string when the
                // bundle has no resources.
                str = str.Substring(0, str.Length - delimiter.Length);
            }

            return str;
        }

        public override string ToString()
        {
            string str = "ResourceReward: ";
            if (HasResources())
            {
                foreach (var resource in Resources)
                {
                    // Only positive entries are printed. HasResources guarantees at least one, so
                    // the comma trim always cuts a real comma.
                    if (resource.Value > 0)
                        str += " " + resource.Key + ": " + resource.Value + ",";
                }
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
