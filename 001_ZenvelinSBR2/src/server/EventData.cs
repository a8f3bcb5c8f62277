namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// One event: times are unix seconds (0 = open), players the number that joined.
    /// </summary>
    [System.Serializable]
    public class EventData
    {
        public string eventUniqueId;
        public string name;
        public long startsAt;
        public long endsAt;
        public int cohortSize;
        public bool active;
        public int players;
    }
}
