namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// One cohort of an event with its players.
    /// </summary>
    [System.Serializable]
    public class EventCohortData
    {
        public string eventUniqueId;
        public string eventCohortUniqueId;
        public EventCohortPlayerData[] players;
    }
}
