/*
 * Reads a player's event participation from event/participation/data/get. eventUniqueId and
 * uniqueId are required and no playerKey is checked. The reply is parsed as
 * EventParticipationData.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Reads a player's participation (value, data type and data) in an event.
    /// </summary>
    public class EventParticipationDataGetRequest : Request
    {
        public EventParticipationDataGetRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "event/participation/data/get";
            if (IsParameterEmpty("eventUniqueId", true))
                return false;
            if (IsParameterEmpty("uniqueId", true))
                return false;
            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            // JsonResponse's doHandleResponse parses the whole body as EventParticipationData and
            // returns false when that gives null.
            Response = new JsonResponse<EventParticipationData>();
            return Response.handleResponse(www, parameters);
        }
    }
}
