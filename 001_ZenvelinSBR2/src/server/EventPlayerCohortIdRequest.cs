/*
 * Asks event/player/cohort/id which cohort a player is in for an event. It needs the same three
 * parameters as EventJoinRequest and parses the same EventCohortIdData reply, but reads rather
 * than joins.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Reads the cohort a player joined in an event.
    /// </summary>
    public class EventPlayerCohortIdRequest : Request
    {
        public EventPlayerCohortIdRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "event/player/cohort/id";
            if (IsParameterEmpty("eventUniqueId", true))
                return false;
            if (IsParameterEmpty("uniqueId", true))
                return false;
            // playerKey is required here, unlike in EventParticipationDataGetRequest, which sends
            // only the two ids.
            if (IsParameterEmpty("playerKey", true))
                return false;
            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new JsonResponse<EventCohortIdData>();
            return Response.handleResponse(www, parameters);
        }
    }
}
