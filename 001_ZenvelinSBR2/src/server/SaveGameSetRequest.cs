/*
 * Stores a save game through "savegame/set". uniqueId, playerKey, increment, ignoreIncrement and
 * data must all be present. The reply is parsed into SaveGameSetData, which returns the player id
 * and an increment number.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    public class SaveGameSetRequest : Request
    {
        public SaveGameSetRequest() { }

        public SaveGameSetRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "savegame/set";

            if (IsParameterEmpty("uniqueId", true))
                return false;
            if (IsParameterEmpty("playerKey", true))
                return false;
            // increment and ignoreIncrement arrive as strings built by Server.SaveGameSet, e.g.
            // "0" and "0". They therefore pass the non-empty check even when their values are zero
            // or false.
            if (IsParameterEmpty("increment", true))
                return false;
            if (IsParameterEmpty("ignoreIncrement", true))
                return false;
            if (IsParameterEmpty("data", true))
                return false;

            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new SaveGameSetResponse();
            return Response.handleResponse(www, parameters);
        }
    }

    public class SaveGameSetResponse : Response
    {
        public override bool doHandleResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Data = JsonUtility.FromJson<SaveGameSetData>(www.downloadHandler.text);
            return Data != null;
        }
    }

    public class SaveGameSetData
    {
        public string uniqueId;
        /// <summary>
        /// increment is sent as a string but parsed back from the reply as an int.
        /// </summary>
        public int increment;
    }
}
