using System;

namespace Zenvelin.SBR2
{
    [Flags]
    public enum EventType
    {
        /// <summary>
        /// A flags value with no zero member, so the default of 0 matches no event type.
        /// </summary>
        Event = 1, // Event, Competition, Cup
        Tournament = 2
    }
}
