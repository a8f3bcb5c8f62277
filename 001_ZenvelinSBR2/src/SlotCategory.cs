namespace Zenvelin.SBR2
{
    // Used in the save game file. This means that names can change and add but never removed.
    public enum SlotCategory
    {
        /// <summary>
        /// Bike3 to Bike5 come after Paint = 14 and are not grouped with Bike0 to Bike2, so that
        /// saved numbers stay the same.
        /// </summary>
        Action0 = 0,
        Action1 = 1,
        Action2 = 2,
        Bike0 = 3,
        Bike1 = 4,
        Bike2 = 5,
        Control0 = 6,
        Control1 = 7,
        Control2 = 8,
        Control3 = 9,
        Ability = 10,
        Consumeable = 11,
        Map = 12,
        Decoration = 13,
        Paint = 14,
        Bike3 = 15,
        Bike4 = 16,
        Bike5 = 17
    }
}
