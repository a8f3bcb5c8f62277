namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// A player's participation in an event.
    /// </summary>
    [System.Serializable]
    public class EventParticipationData
    {
        public string eventUniqueId;
        public string uniqueId;
        public string eventCohortUniqueId;
        public int value;
        public int dataType;
        public string data;
    }
}
