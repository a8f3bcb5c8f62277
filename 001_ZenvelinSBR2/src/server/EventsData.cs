namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// The server's time (unix seconds) and its events.
    /// </summary>
    [System.Serializable]
    public class EventsData
    {
        public long time;
        public EventData[] events;
    }
}
