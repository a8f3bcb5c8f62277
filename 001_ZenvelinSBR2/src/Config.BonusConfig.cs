namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// A bonus mechanic with its value that legendary items can carry (drawn through the save
        /// game's BonusIndexPool).
        /// </summary>
        public class BonusConfig
        {
            public readonly Mechanic Mechanic;
            public readonly float Value;

            public BonusConfig(Mechanic mechanic, float value)
            {
                Mechanic = mechanic;
                Value = value;
            }
        }
    }
}
