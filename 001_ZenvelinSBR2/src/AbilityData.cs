using System;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Saved progress of one ability: collected points and the unlocked level (0 = locked).
    /// </summary>
    [Serializable]
    public class AbilityData
    {
        public Mechanic Mechanic;
        public int Points;
        public int Level;

        public AbilityData(Mechanic mechanic, int points, int level = 0)
        {
            this.Mechanic = mechanic;
            this.Points = points;
            this.Level = level;
        }

        public override string ToString()
        {
            return "AbilityData(" + Mechanic + ", points: " + Points + ", level: " + Level + ")";
        }
    }
}
