namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// A player in a cohort with the value and data type it reported.
    /// </summary>
    [System.Serializable]
    public class EventCohortPlayerData
    {
        public string uniqueId;
        public string name;
        public int value;
        public int dataType;
    }
}
