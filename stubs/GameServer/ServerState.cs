// Stand-in for the game's web API: everything the stand-in server remembers. It is kept in
// memory and, when GameServerStub has a data folder, written there as one JSON file.
using System.Collections.Generic;

namespace Zenvelin.GameServer
{
    public class ServerState
    {
        public Dictionary<string, PlayerEntry> Players = new Dictionary<string, PlayerEntry>();
        public Dictionary<string, SaveGameEntry> SaveGames = new Dictionary<string, SaveGameEntry>();
        public List<RecordingEntry> Recordings = new List<RecordingEntry>();
        public List<EventEntry> Events = new List<EventEntry>();
        public List<ParticipationEntry> Participations = new List<ParticipationEntry>();
        public List<SupportRequestEntry> SupportRequests = new List<SupportRequestEntry>();
        public List<NewsletterEntry> Newsletter = new List<NewsletterEntry>();

        public class PlayerEntry
        {
            public string PlayerKey;
            public string Name;
        }

        /// <summary>Data is the Base64 save game exactly as sent; Increment the revision it carried.</summary>
        public class SaveGameEntry
        {
            public string Data;
            public int Increment;
        }

        /// <summary>One per player, label, type and cohort ("" when not for an event).</summary>
        public class RecordingEntry
        {
            public string PlayerUniqueId;
            public string Label;
            public int Type;
            public string EventCohortUniqueId = "";
            public int Value;
            public bool Valid = true;
            public string Data;
        }

        public class EventEntry
        {
            public string UniqueId;
            public string Name;
            public int CohortSize;
            public long StartsAt;
            public long EndsAt;
        }

        /// <summary>A player's place in an event: the cohort it was put in and its reported data.</summary>
        public class ParticipationEntry
        {
            public string EventUniqueId;
            public string PlayerUniqueId;
            public string CohortUniqueId;
            public int Value;
            public int DataType;
            public string Data = "";
        }

        public class SupportRequestEntry
        {
            public string SupportRequestId;
            public string Email, Details, Device, SaveGame, GameVersion, OsVersion;
            public long CreatedAt;
        }

        public class NewsletterEntry
        {
            public string Email;
            public string Source;
            public long CreatedAt;
        }
    }
}
