/*
 * Fetches the event list from the events path. prepareRequest checks nothing, so it always
 * succeeds, and the reply is parsed as EventsData, the server time plus an array of EventData.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Lists the events (competitions) the server runs; takes no parameters.
    /// </summary>
    public class EventsRequest : Request
    {
        public EventsRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "events";
            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new JsonResponse<EventsData>();
            return Response.handleResponse(www, parameters);
        }
    }
}
