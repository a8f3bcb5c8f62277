/*
 * Writes a player's participation to event/participation/data/set and reads back the stored
 * EventParticipationData. The required parameters are checked in order, and the optional data
 * parameter is dropped when empty.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Stores a player's participation (value, data type and data) in an event.
    /// </summary>
    public class EventParticipationDataSetRequest : Request
    {
        public EventParticipationDataSetRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "event/participation/data/set";
            if (IsParameterEmpty("eventUniqueId", true))
                return false;
            if (IsParameterEmpty("uniqueId", true))
                return false;
            if (IsParameterEmpty("playerKey", true))
                return false;
            // value and dataType must be present as well; only data may be left out.
            if (IsParameterEmpty("value", true))
                return false;
            if (IsParameterEmpty("dataType", true))
                return false;
            // Unlike the checks above, an empty data does not stop the request; it is only removed
            // from the parameters.
            RemoveParameterIfEmpty("data");
            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new JsonResponse<EventParticipationData>();
            return Response.handleResponse(www, parameters);
        }
    }
}
