using System;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The input callback category that drives a Mechanic member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class GameInputEventCategoryAttribute : Attribute
    {
        public readonly GameControlCallback.Category Category;

        public GameInputEventCategoryAttribute(GameControlCallback.Category category)
        {
            Category = category;
        }
    }
}
