namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// The XP from which a player level starts and the ability points it gives (to one
        /// mechanic, or to a random upgradeable ability if none is named).
        /// </summary>
        public class PlayerLevelConfig
        {
            public readonly int XP;
            public readonly int PlayerLevel;
            public readonly int CapabilityPoints;
            public readonly Mechanic? CapabilityMechanic;

            public PlayerLevelConfig(int xp, int playerLevel, int capabilityPoints, Mechanic? capabilityMechanic)
            {
                XP = xp;
                PlayerLevel = playerLevel;
                CapabilityPoints = capabilityPoints;
                CapabilityMechanic = capabilityMechanic;
            }
        }
    }
}
