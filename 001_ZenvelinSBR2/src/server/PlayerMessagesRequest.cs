/*
 * Reads a player's messages from player/messages. uniqueId and playerKey must both be non-empty,
 * checked in that order, and the reply is parsed as PlayerMessagesData, an id plus a string array.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Reads the messages the server holds for a player.
    /// </summary>
    public class PlayerMessagesRequest : Request
    {
        public PlayerMessagesRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "player/messages";
            if (IsParameterEmpty("uniqueId", true))
                return false;
            if (IsParameterEmpty("playerKey", true))
                return false;
            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            // When the parsed object is null, JsonResponse's doHandleResponse returns false.
            Response = new JsonResponse<PlayerMessagesData>();
            return Response.handleResponse(www, parameters);
        }
    }
}
