namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// The player's id and current name.
    /// </summary>
    [System.Serializable]
    public class PlayerNameGetData
    {
        public string uniqueId;
        public string name;
    }
}
