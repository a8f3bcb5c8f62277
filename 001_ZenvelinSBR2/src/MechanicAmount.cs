/*
 * A mechanic with a whole amount; ToString puts the amount first, then the mechanic's name.
 */
using System;

namespace Zenvelin.SBR2
{
    [Serializable]
    public struct MechanicAmount
    {
        public Mechanic Mechanic;
        public int Amount;

        public MechanicAmount(Mechanic mechanic, int amount)
        {
            this.Mechanic = mechanic;
            this.Amount = amount;
        }

        public override string ToString()
        {
            return "" + Amount + " " + Mechanic;
        }
    }
}
