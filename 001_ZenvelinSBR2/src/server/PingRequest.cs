/*
 * Pings the server at the ping path with no parameter checks, so preparation never fails. The
 * reply body is parsed as PingData, whose only field is the server time in unix seconds.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Checks that the server answers; takes no parameters.
    /// </summary>
    public class PingRequest : Request
    {
        public PingRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "ping";
            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new JsonResponse<PingData>();
            return Response.handleResponse(www, parameters);
        }
    }
}
