/*
 * Builds the "player/name/set" call. The request appends that path to the base URL and requires
 * uniqueId, playerKey and name to be present. The response parses the reply body into a
 * PlayerNameSetData holding the player's id and name. Server error replies are filtered out by the
 * shared Response.handleResponse before this class's parser runs.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    public class PlayerNameSetRequest : Request
    {
        public PlayerNameSetRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "player/name/set";

            if (IsParameterEmpty("uniqueId", true))
                return false;
            if (IsParameterEmpty("playerKey", true))
                return false;
            if (IsParameterEmpty("name", true))
                return false;

            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            // A new response object is created for each reply, so Response holds only the latest
            // outcome.
            Response = new PlayerNameSetResponse();
            return Response.handleResponse(www, parameters);
        }
    }

    public class PlayerNameSetResponse : Response
    {
        public override bool doHandleResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Data = JsonUtility.FromJson<PlayerNameSetData>(www.downloadHandler.text);
            return Data != null;
        }
    }

    public class PlayerNameSetData
    {
        public string uniqueId;
        public string name;
    }
}
