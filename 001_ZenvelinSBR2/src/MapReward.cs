/*
 * Counterpart of ItemReward that keeps only items whose Mechanic is Map, filtering out everything
 * else in the constructor and in AddMap. Maps leave from the front through ConsumeOneMap, or all
 * at once through ConsumeAllMaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class MapReward
    {
        public List<Item> Maps;

        public MapReward(params Item[] maps) : this(maps.ToList())
        {
        }

        public MapReward(List<Item> maps)
        {
            // Builds a new list holding only non-null maps, so the caller's list is not stored.
            Maps = maps.Where(i => i != null && i.Mechanic.Equals(Mechanic.Map)).ToList();
        }

        public int Count()
        {
            return Maps.Count();
        }

        public void AddMap(Item map)
        {
            if (Maps == null)
                Maps = new List<Item>();

            // Nulls and non-map items are ignored without any error.
            if (map != null && map.Mechanic.Equals(Mechanic.Map))
                Maps.Add(map);
        }

        public bool HasMaps()
        {
            return Maps != null && Maps.Count() > 0;
        }

        public Item ConsumeOneMap()
        {
            if (HasMaps())
            {
                // Maps leave in the order they were added.
                var map = Maps[0];
                Maps.RemoveAt(0);
                return map;
            }

            // Returns null when no maps are left.
            return null;
        }

        /// <summary>
        /// Hands over the list itself and gives Maps a fresh empty list, so the reward stays usable
        /// afterwards.
        /// </summary>
        public List<Item> ConsumeAllMaps()
        {
            if (HasMaps())
            {
                var maps = Maps;
                Maps = new List<Item>();
                return maps;
            }

            // When there are no maps, a new empty list is returned and the current Maps list is
            // kept.
            return new List<Item>();
        }

        public MapReward Copy()
        {
            // The copy shares the same Item objects but has its own list.
            var copy = new MapReward(new Item[] { });

            foreach (var map in Maps)
            {
                copy.AddMap(map);
            }

            return copy;
        }

        public void Clear()
        {
            Maps.Clear();
        }

        public override string ToString()
        {
            string str = "MapReward: ";
            if (Maps != null && Maps.Count() > 0)
            {
                foreach (var map in Maps)
                {
                    str += " " + map + ",";
                }
                // Cuts off the comma after the last map.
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
