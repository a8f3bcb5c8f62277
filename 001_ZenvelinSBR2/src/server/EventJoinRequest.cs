/*
 * Posts a join to the server's event/join path. prepareRequest builds the URL and requires
 * eventUniqueId, uniqueId and playerKey, then prepareResponse reads the reply as EventCohortIdData
 * through a JsonResponse.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Joins a player to an event; the reply names the cohort the player was put in.
    /// </summary>
    public class EventJoinRequest : Request
    {
        public EventJoinRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "event/join";
            // The checks run in this order and the first empty one ends preparation with false.
            // url is already set by then.
            if (IsParameterEmpty("eventUniqueId", true))
                return false;
            if (IsParameterEmpty("uniqueId", true))
                return false;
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
