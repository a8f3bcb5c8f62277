/*
 * Holds a list of items that are not maps. Nulls and items whose Mechanic is Map are filtered out
 * both in the constructor and in AddItem, the opposite of what MapReward keeps. Items leave
 * first-in-first-out through ConsumeOneItem, and GetMaxQuality scans them for the highest
 * ItemQuality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenvelin.SBR2
{
    public class ItemReward
    {
        public List<Item> Items;

        public ItemQuality MaxItemQuality
        {
            get { return GetMaxQuality(); }
        }

        public ItemReward(params Item[] items) : this(items.ToList())
        {
        }

        public ItemReward(List<Item> items)
        {
            // Where and ToList build a new list, so the caller's list is not stored, and nulls and
            // maps are dropped.
            Items = items.Where(i => i != null && !i.Mechanic.Equals(Mechanic.Map)).ToList();
        }

        public ItemQuality GetMaxQuality()
        {
            // Starting at Common means an empty or null list reports Common. Qualities are
            // compared by their enum order.
            var max = ItemQuality.Common;

            if (Items != null)
            {
                foreach (var item in Items)
                {
                    if (item.ItemQuality > max)
                    {
                        max = item.ItemQuality;
                    }
                }
            }

            return max;
        }

        public int Count()
        {
            return Items.Count();
        }

        public void AddItem(Item item)
        {
            if (Items == null)
                Items = new List<Item>();

            // Nulls and maps are ignored without any error.
            if (item != null && !item.Mechanic.Equals(Mechanic.Map))
                Items.Add(item);
        }

        public bool HasItems()
        {
            return Items != null && Items.Count() > 0;
        }

        public Item ConsumeOneItem()
        {
            if (HasItems())
            {
                // Items leave from the front, in the order they were added.
                var item = Items[0];
                Items.RemoveAt(0);
                return item;
            }

            // Returns null when no items are left.
            return null;
        }

        public ItemReward Copy()
        {
            // The copy holds the same Item objects in its own list, so removing items from one
            // list does not affect the other.
            var copy = new ItemReward(new Item[] { });

            foreach (var item in Items)
            {
                copy.AddItem(item);
            }

            return copy;
        }

        public void Clear()
        {
            Items.Clear();
        }

        public override string ToString()
        {
            string str = "ItemReward: ";
            if (Items != null && Items.Count() > 0)
            {
                foreach (var item in Items)
                {
                    str += " " + item + ",";
                }
                // Cuts off the comma after the last item.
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
