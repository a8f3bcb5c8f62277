/*
 * Groups one chest's contents (items, maps, ability points, resources and consumables) with the
 * number of keys needed to open it. The constructors that take parts replace any null part with an
 * empty one, but the parameterless constructor leaves maps and consumables null, which the Has*
 * checks allow for. HasRewards is true if any part holds something. Copy copies each non-empty
 * part into a new bundle.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class RewardBundle
    {
        protected ItemReward items;
        /// <summary>
        /// The getters return the part objects themselves, so callers change the bundle's contents
        /// through them.
        /// </summary>
        public ItemReward Items { get { return items; } }
        protected MapReward maps;
        public MapReward Maps { get { return maps; } }

        private AbilityReward abilities;
        public AbilityReward Abilities { get { return abilities; } }

        private ResourceBundle resources;
        public ResourceBundle Resources { get { return resources; } }

        protected ConsumeableReward consumeables;
        public ConsumeableReward Consumeables { get { return consumeables; } }

        public int RequiredKeys;

        /// <summary>
        /// This constructor takes no maps or consumables and always starts them empty.
        /// </summary>
        public RewardBundle(ItemReward items, AbilityReward abilities, ResourceBundle resources, int requiredKeys)
        {
            this.items = items;
            if (this.items == null)
                this.items = new ItemReward(new Item[] { });
            
            this.abilities = abilities;
            if (this.abilities == null)
                this.abilities = new AbilityReward();
            
            this.resources = resources;
            if (this.resources == null)
                this.resources = new ResourceBundle(0, 0, 0, 0, 0, 0, 0);

            this.maps = new MapReward(new Item[] { });
            this.consumeables = new ConsumeableReward(new MechanicAmount[] { });
            this.RequiredKeys = requiredKeys;
        }

        /// <summary>
        /// A race chest: opening it takes Config.KeysPerLevelRace keys.
        /// </summary>
        public RewardBundle(ItemReward items, AbilityReward abilities, ResourceBundle resources, MapReward maps)
            : this(items, abilities, resources, maps, null, Config.KeysPerLevelRace)
        {
        }

        public RewardBundle(ItemReward items, AbilityReward abilities, ResourceBundle resources, MapReward maps, ConsumeableReward consumeables, int requiredKeys)
        {
            this.items = items;
            if (this.items == null)
                this.items = new ItemReward(new Item[] { });

            this.abilities = abilities;
            if (this.abilities == null)
                this.abilities = new AbilityReward();

            this.resources = resources;
            if (this.resources == null)
                this.resources = new ResourceBundle(0, 0, 0, 0, 0, 0, 0);

            this.maps = maps;
            if (this.maps == null)
                this.maps = new MapReward(new Item[] { });

            this.consumeables = consumeables;
            if (this.consumeables == null)
                this.consumeables = new ConsumeableReward(new MechanicAmount[] { });
            
            this.RequiredKeys = requiredKeys;
        }

        /// <summary>
        /// Maps and consumeables stay null here. HasMaps and HasConsumeables check for that, but
        /// the Maps and Consumeables getters return null.
        /// </summary>
        public RewardBundle()
        {
            items = new ItemReward(new Item[] { });
            abilities = new AbilityReward();
            resources = new ResourceBundle(0, 0, 0, 0, 0, 0, 0);
            RequiredKeys = 0;
        }

        public bool HasRewards()
        {
            return HasItems() 
                || HasResources() 
                || HasAbilities()
                || HasMaps()
                || HasConsumeables();
        }

        public bool HasItems()
        {
            return items != null && items.HasItems();
        }

        public bool HasAbilities()
        {
            return abilities != null && abilities.HasPoints();
        }

        public bool HasAbilityPoints(Mechanic mechanic)
        {
            // The total is checked before the single mechanic, so {A:3, B:-5} reports false for A
            // even though A has 3 points.
            return abilities != null && abilities.HasPoints() && abilities.HasPoints(mechanic);
        }

        public bool HasResources()
        {
            return resources != null && resources.HasResources();
        }

        public bool HasResource(Resource resource)
        {
            // As with ability points, a positive resource reports false if the bundle's total is
            // not positive.
            return resources != null && resources.HasResources() && resources.HasResource(resource);
        }

        public bool HasMaps()
        {
            return Maps != null && Maps.HasMaps();
        }

        public bool HasConsumeables()
        {
            return Consumeables != null && Consumeables.HasConsumeables();
        }

        public int Count()
        {
            // Adds entry counts, not amounts, and leaves out maps and consumables. Two items,
            // {Coin:50, XP:0} and {A:1} give 2 + 1 + 1 = 4.
            return items.Count()
                + resources.Count()
                + abilities.Count();
        }

        public ItemQuality MaxItemQuality
        {
            get { return GetMaxItemQuality();  }
        }

        public ItemQuality GetMaxItemQuality()
        {
            if (items != null)
                return items.GetMaxQuality();

            return ItemQuality.Common;
        }

        public override string ToString()
        {
            // Empty parts print as empty strings between the separators. Maps and consumables are
            // not printed.
            return "RewardBundle: " +
                (HasResources() ? resources.ToString() : "") + ", " +
                (HasItems() ? items.ToString() : "") + ",  " +
                (HasAbilities() ? abilities.ToString() : "") + ", " +
                "MaxItemQualiy (" +
                MaxItemQuality.ToString() +
                "), ..";
        }

        public RewardBundle Copy()
        {
            // Parts with nothing in them are passed as null and rebuilt empty; maps and
            // consumables are copied as well.
            return new RewardBundle(HasItems() ? items.Copy() : null, HasAbilities() ? abilities.Copy() : null, HasResources() ? resources.Copy() : null, HasMaps() ? maps.Copy() : null, HasConsumeables() ? consumeables.Copy() : null, RequiredKeys);
        }
    }
}
