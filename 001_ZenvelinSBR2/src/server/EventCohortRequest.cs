/*
 * Builds the event cohort read request and parses its JSON reply into EventCohortData.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Reads the players of one cohort of an event with their values.
    /// </summary>
    public class EventCohortRequest : Request
    {
        public EventCohortRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "event/cohort";
            // Returns false, so the request counts as not prepared, when either the event id or
            // the cohort id parameter is empty.
            if (IsParameterEmpty("eventUniqueId", true))
                return false;
            if (IsParameterEmpty("eventCohortUniqueId", true))
                return false;
            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            // A new JsonResponse typed to EventCohortData is created for each reply.
            Response = new JsonResponse<EventCohortData>();
            return Response.handleResponse(www, parameters);
        }
    }
}
