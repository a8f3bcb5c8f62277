/*
 * Loads the player's save game through "savegame/get". The request requires uniqueId and
 * playerKey, and the reply is parsed into SaveGameGetData with the player id and the save data
 * string.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    public class SaveGameGetRequest : Request
    {
        /// <summary>
        /// Response.Error, which handleResponse copies from the reply's error field, can be
        /// compared with this constant.
        /// </summary>
        public const string ErrorOldGameVersion = "oldGameVersion";

        /// <summary>
        /// This parameterless constructor passes no base URL, key or version, so it relies on the
        /// Request defaults.
        /// </summary>
        public SaveGameGetRequest() { }

        public SaveGameGetRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "savegame/get";

            if (IsParameterEmpty("uniqueId", true))
                return false;
            if (IsParameterEmpty("playerKey", true))
                return false;

            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new SaveGameGetResponse();
            return Response.handleResponse(www, parameters);
        }
    }

    public class SaveGameGetResponse : Response
    {
        public override bool doHandleResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Data = JsonUtility.FromJson<SaveGameGetData>(www.downloadHandler.text);
            return Data != null;
        }
    }

    public class SaveGameGetData
    {
        public string uniqueId;
        /// <summary>
        /// data stays the raw string from the reply; this response does not decode it.
        /// </summary>
        public string data;
    }
}
