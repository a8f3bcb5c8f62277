namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Messages the server holds for the player.
    /// </summary>
    [System.Serializable]
    public class PlayerMessagesData
    {
        public string uniqueId;
        public string[] messages;
    }
}
