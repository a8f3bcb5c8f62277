namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// An ability: the mechanic it raises, its unit names, the values per level and, per
        /// level, the points it costs (UgradePoints) and the value it unlocks (UgradeValues).
        /// </summary>
        public class AbilityConfig
        {
            public readonly Mechanic Mechanic;
            public readonly string PointsUnit;
            public readonly string PointsUnitGain;
            public readonly string PointsUnitLose;
            public readonly float[] Values;
            public readonly float[] DisplayValues;
            public readonly int[] UgradeValues;
            public readonly int[] UgradePoints;

            public AbilityConfig(Mechanic mechanic, string pointsUnit, string pointsUnitGain, string pointsUnitLose, float[] values, float[] displayValues, int[] upgradeValues, int[] upgradePoints)
            {
                Mechanic = mechanic;
                PointsUnit = pointsUnit;
                PointsUnitGain = pointsUnitGain;
                PointsUnitLose = pointsUnitLose;
                Values = values;
                DisplayValues = displayValues;
                UgradeValues = upgradeValues;
                UgradePoints = upgradePoints;
            }
        }
    }
}
