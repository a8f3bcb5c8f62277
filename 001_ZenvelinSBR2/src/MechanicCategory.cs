namespace Zenvelin.SBR2
{
    // DO NOT CHANGE THE INT VALUES. YOU'D LOOSE COMPATABILITY WITH EXISTING SAVES!
    public enum MechanicCategory
    {
        Controls = 0,
        Active = 1,
        Helmet = 2,
        Suit = 3,
        Bike = 4,

        /// <summary>
        /// Bonus, Ability, Consumeable and Paint only group items. No Mechanic member may be
        /// treated as one of these abilities.
        /// </summary>
        Bonus = 5, // Not used as a mechanic itself. Used to distinguish which sub category the item belongs to.
        Ability = 6, // Not used as a mechanic itself. Used to distinguish which sub category the item belongs to.
        /// <summary>
        /// Items tagged Undefined still have to be given a category before they are used.
        /// </summary>
        Undefined = 7, // Used as a marker for not yet categorized (new) items.
        Consumeable = 8, // Not used as a mechanic itself. Used to distinguish which sub category the item belongs to.
        Map = 9,
        Decoration = 10,
        Paint = 11 // Not used as a mechanic itself. Used for the paint shop and to apply a paint to a bike.
    }
}
