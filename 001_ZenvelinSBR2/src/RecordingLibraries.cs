using Zenvelin.SBR2.server;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The recordings the game knows about at runtime.
    /// </summary>
    public class RecordingLibraries
    {
        /// <summary>
        /// The player's own recording headers, downloaded at start (null when that failed).
        /// </summary>
        public PlayerRecordingHeader[] CachedHeaders;
    }
}
