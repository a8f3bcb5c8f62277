using System;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A mechanic and its value. A class, since an item's upgrade changes the shared instance.
    /// </summary>
    [Serializable]
    public class MechanicInfo
    {
        public Mechanic Mechanic;
        public float Value;

        public MechanicInfo(Mechanic mechanic, float value)
        {
            this.Mechanic = mechanic;
            this.Value = value;
        }

        public override string ToString()
        {
            return Mechanic + " " + Value;
        }
    }
}
