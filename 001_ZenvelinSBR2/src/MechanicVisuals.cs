/*
 * Supplies UI icons and colors for mechanics, resources and item qualities. The three mechanic
 * getters build a folder-and-prefix path from Config.MechanicToString. Each loads the sprite
 * through Resources.Load on the first request and serves it from the shared static cache
 * afterwards. Resource icons work the same way, using a singular or plural name. The color getters
 * map ItemQuality or Resource values to fixed colors; unlisted qualities fall back to Common, and
 * unlisted resources fall back to a shared tint.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class MechanicVisuals
    {
        /// <summary>
        /// One cache is shared by items, consumeables, abilities and resources. Mechanic icons are
        /// keyed by their load path, so each kind of a mechanic caches its own sprite.
        /// </summary>
        private static Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();

        /// <summary>
        /// Example: if MechanicToString returns X, the sprite loads from Items/ItemX and is cached
        /// under that same string. Resources.Load returns null for a path that holds no sprite.
        /// That null is cached as well, so later calls return null without loading again.
        /// </summary>
        public static Sprite GetItemIcon(Mechanic itemMechanic)
        {
            string path = "Items/Item" + Config.MechanicToString(itemMechanic);
            if (!spriteCache.ContainsKey(path))
            {
                spriteCache.Add(path, Resources.Load<Sprite>(path));
            }

            return spriteCache[path];
        }

        public static Sprite GetConsumeableIcon(Mechanic mechanic)
        {
            string path = "Consumeables/Consumeable" + Config.MechanicToString(mechanic);
            if (!spriteCache.ContainsKey(path))
            {
                // Keyed by the load path, so GetItemIcon and GetAbilityIcon for the same
                // mechanic cache their own sprites.
                spriteCache.Add(path, Resources.Load<Sprite>(path));
            }

            return spriteCache[path];
        }

        public static Sprite GetAbilityIcon(Mechanic abilityMechanic)
        {
            string path = "Abilities/Ability" + Config.MechanicToString(abilityMechanic);
            if (!spriteCache.ContainsKey(path))
            {
                spriteCache.Add(path, Resources.Load<Sprite>(path));
            }

            return spriteCache[path];
        }

        /// <summary>
        /// The cache key is the bare name without the Res/ folder, unlike the mechanic getters,
        /// whose keys are full paths. An amount above 1 picks the plural file: with the default of
        /// 2, a name N loads Res/Ns, while 1, 0 or a negative amount loads Res/N. Singular and
        /// plural are cached under separate keys.
        /// </summary>
        public static Sprite GetResourceIcon(Resource resource, int amount = 2)
        {
            string res = Config.ResourceToString(resource);
            if (amount > 1)
            {
                res += "s";
            }

            if (!spriteCache.ContainsKey(res))
            {
                spriteCache.Add(res, Resources.Load<Sprite>("Res/" + res));
            }

            return spriteCache[res];
        }

        // color for all elements except text with varying colors
        public static Color CommonItemBgColor = new Color(0.486f, 0.706f, 0.710f);
        public static Color RareItemBgColor = new Color(0.431f, 0.635f, 0.965f);
        public static Color EpicItemBgColor = new Color(0.792f, 0.486f, 1.000f);
        public static Color LegendaryItemBgColor = new Color(1.000f, 0.675f, 0.184f);

        // Colors for text with varying colors only
        public static Color CommonItemFgColor = new Color(0f, 0.659f, 0.671f);
        public static Color RareItemFgColor = new Color(0.278f, 0.533f, 0.937f);
        public static Color EpicItemFgColor = new Color(0.596f, 0f, 1.000f);
        public static Color LegendaryItemFgColor = new Color(1.000f, 0.604f, 0f);

        /// <summary>
        /// Returns the current value of the public static field, so code that reassigns one of
        /// those fields changes later results. Qualities not listed fall through to Common.
        /// </summary>
        public static Color GetItemBgColor(ItemQuality itemQuality)
        {
            switch (itemQuality)
            {
                case ItemQuality.Legendary:
                    return LegendaryItemBgColor;
                case ItemQuality.Epic:
                    return EpicItemBgColor;
                case ItemQuality.Rare:
                    return RareItemBgColor;
                case ItemQuality.Common:
                default:
                    return CommonItemBgColor;
            }
        }

        public static Color GetItemFgColor(ItemQuality itemQuality)
        {
            switch (itemQuality)
            {
                case ItemQuality.Legendary:
                    return LegendaryItemFgColor;
                case ItemQuality.Epic:
                    return EpicItemFgColor;
                case ItemQuality.Rare:
                    return RareItemFgColor;
                case ItemQuality.Common:
                default:
                    return CommonItemFgColor;
            }
        }

        /// <summary>
        /// Returns fixed strings instead of converting the FgColor fields, so reassigning a field
        /// leaves this result unchanged. With addHash false the prefix is empty: Epic gives 9800FF
        /// instead of #9800FF.
        /// </summary>
        public static string GetItemFgColorHex(ItemQuality quality, bool addHash = true)
        {
            string prefix = addHash ? "#" : "";

            switch (quality)
            {
                case ItemQuality.Legendary:
                    return prefix + "EEA900";
                case ItemQuality.Epic:
                    return prefix + "9800FF";
                case ItemQuality.Rare:
                    return prefix + "4788EF";
                case ItemQuality.Common:
                default:
                    return prefix + "8C8C8C";
            }
        }

        /// <summary>
        /// Builds a new Color on each call. Only Coin has its own values; every other listed
        /// resource and any unlisted value return the same tint.
        /// </summary>
        public static Color GetResourceBgColor(Resource resource)
        {
            switch (resource)
            {
                case Resource.Gem:
                    return new Color(0.384f, 0.534f, 0.613f);
                case Resource.XP:
                    return new Color(0.384f, 0.534f, 0.613f);
                case Resource.Coin:
                    return new Color(0.612f, 0.569f, 0.384f);
                case Resource.Key:
                    return new Color(0.384f, 0.534f, 0.613f);
                case Resource.Shard:
                    return new Color(0.384f, 0.534f, 0.613f);
                case Resource.Token:
                    return new Color(0.384f, 0.534f, 0.613f);
                case Resource.Chip:
                    return new Color(0.384f, 0.534f, 0.613f);
                case Resource.CapabilityPoint:
                    return new Color(0.384f, 0.534f, 0.613f);
                default:
                    return new Color(0.384f, 0.534f, 0.613f);
            }
        }
    }
}
