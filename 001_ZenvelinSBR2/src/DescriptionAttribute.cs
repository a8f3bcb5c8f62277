using System;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The localization term describing a Mechanic member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DescriptionAttribute : Attribute
    {
        public readonly string Term;

        public DescriptionAttribute(string term)
        {
            Term = term;
        }
    }
}
