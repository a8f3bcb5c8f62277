namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// A mechanic's values per item level (index 0 = item level 1; negative = no value) and the
        /// random variance around them. The category is the one the member's [Type] names.
        /// </summary>
        public class MechanicConfig
        {
            public readonly Mechanic Mechanic;
            public readonly MechanicCategory Category;
            public readonly float[] Values;
            public readonly float Variance;

            public MechanicConfig(Mechanic mechanic, float[] values, float variance = 0f)
            {
                Mechanic = mechanic;
                Category = TypeAttribute.Of(mechanic);
                Values = values;
                Variance = variance;
            }
        }
    }
}
