namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// The cohort a player is in for an event (reply to join and to the cohort id call).
    /// </summary>
    [System.Serializable]
    public class EventCohortIdData
    {
        public string eventUniqueId;
        public string eventCohortUniqueId;
    }
}
