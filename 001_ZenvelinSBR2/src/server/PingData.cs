namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Ping reply: the server's time (unix seconds).
    /// </summary>
    [System.Serializable]
    public class PingData
    {
        public long time;
    }
}
