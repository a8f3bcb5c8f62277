/*
 * Builds the "player/new" call, where name, uniqueId and playerKey are all optional. Each empty
 * one is dropped before the call, and the reply is parsed into PlayerNewData carrying the player's
 * id, key and name. Server error replies are filtered out by Response.handleResponse before
 * PlayerNewResponse parses anything.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    public class PlayerNewRequest : Request
    {
        public PlayerNewRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "player/new";

            // Each parameter is first removed when empty and then checked with the second argument
            // false. Preparation ends with false only when that check still reports the parameter
            // empty.
            RemoveParameterIfEmpty("name");
            if (IsParameterEmpty("name", false))
                return false;
            RemoveParameterIfEmpty("uniqueId");
            if (IsParameterEmpty("uniqueId", false))
                return false;
            RemoveParameterIfEmpty("playerKey");
            if (IsParameterEmpty("playerKey", false))
                return false;

            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new PlayerNewResponse();
            return Response.handleResponse(www, parameters);
        }
    }

    public class PlayerNewResponse : Response
    {
        public override bool doHandleResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Data = JsonUtility.FromJson<PlayerNewData>(www.downloadHandler.text);
            return Data != null;
        }
    }

    public class PlayerNewData
    {
        public string uniqueId;
        public string playerKey;
        public string name;
    }
}
