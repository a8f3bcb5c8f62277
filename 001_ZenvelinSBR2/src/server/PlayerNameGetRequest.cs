/*
 * Reads a player's name from player/name/get as PlayerNameGetData; only uniqueId is required.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Reads a player's name. uniqueId is required; playerKey is optional and checked when sent.
    /// </summary>
    public class PlayerNameGetRequest : Request
    {
        public PlayerNameGetRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "player/name/get";
            if (IsParameterEmpty("uniqueId", true))
                return false;
            // An empty playerKey is removed rather than rejected, so the same request works with
            // or without a key. The optional data in EventParticipationDataSetRequest and source
            // in NewsletterNewRequest follow the same pattern.
            RemoveParameterIfEmpty("playerKey");
            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new JsonResponse<PlayerNameGetData>();
            return Response.handleResponse(www, parameters);
        }
    }
}
