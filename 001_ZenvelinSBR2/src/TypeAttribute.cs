using System;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The item category of a Mechanic member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TypeAttribute : Attribute
    {
        public readonly MechanicCategory Category;

        public TypeAttribute(MechanicCategory category)
        {
            Category = category;
        }

        /// <summary>
        /// The category the member's [Type] names (Undefined if it has none).
        /// </summary>
        public static MechanicCategory Of(Mechanic mechanic)
        {
            var field = typeof(Mechanic).GetField(mechanic.ToString());
            var attribute = field == null ? null : (TypeAttribute)GetCustomAttribute(field, typeof(TypeAttribute));
            return attribute == null ? MechanicCategory.Undefined : attribute.Category;
        }
    }
}
