// Stand-in for the game's web API: the endpoint paths GameServerStub answers, relative to its
// base URL, as the client's request classes append them in prepareRequest (the first group was
// named by the first commit, the second was chosen here and the later request classes follow it).
namespace Zenvelin.GameServer
{
    public static class Endpoints
    {
        // Named by the client (src/server/*Request.cs).
        public const string PlayerNew = "player/new";
        public const string PlayerNameSet = "player/name/set";
        public const string SaveGameGet = "savegame/get";
        public const string SaveGameSet = "savegame/set";
        public const string PlayerRecordingSet = "player/recording/set";
        public const string PlayerRecordingGet = "player/recording/get";
        public const string PlayerRecordingHeaders = "player/recording/headers";
        public const string RecordingsDifficulty = "recordings/difficulty";
        public const string SupportRequestNew = "support/request/new";

        // Chosen here; PingRequest, PlayerNameGetRequest, ... and the Event*Request classes use them.
        public const string Ping = "ping";
        public const string PlayerNameGet = "player/name/get";
        public const string PlayerMessages = "player/messages";
        public const string NewsletterNew = "newsletter/new";
        public const string Events = "events";
        public const string EventJoin = "event/join";
        public const string EventPlayerCohortId = "event/player/cohort/id";
        public const string EventCohort = "event/cohort";
        public const string EventParticipationDataGet = "event/participation/data/get";
        public const string EventParticipationDataSet = "event/participation/data/set";
    }
}
