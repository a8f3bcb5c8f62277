using System;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The grammatical gender of a Mechanic member's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class GenderAttribute : Attribute
    {
        public readonly MechanicGender Gender;

        public GenderAttribute(MechanicGender gender)
        {
            Gender = gender;
        }
    }
}
