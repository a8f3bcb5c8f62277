namespace Zenvelin.SBR2
{
    /// <summary>
    /// Groups the game's input callbacks; Mechanic tags each member with its Category.
    /// </summary>
    public static class GameControlCallback
    {
        public enum Category
        {
            // Handled by the mechanic's own code rather than a shared input handler.
            Custom = 0
        }
    }
}
