/*
 * Uploads a recording through "player/recording/set". Player id and key, label, type, value and
 * the Base64 recording data must all be present, while an empty eventCohortUniqueId is simply
 * dropped. The reply is parsed into PlayerRecordingSetData, which returns the type and label.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    public class PlayerRecordingSetRequest : Request
    {
        public PlayerRecordingSetRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "player/recording/set";

            if (IsParameterEmpty("uniqueId", true))
                return false;
            if (IsParameterEmpty("playerKey", true))
                return false;
            if (IsParameterEmpty("label", true))
                return false;
            if (IsParameterEmpty("type", true))
                return false;
            if (IsParameterEmpty("value", true))
                return false;
            // data is the Base64-encoded JSON of the recording, built by Server.PlayerRecordingSet
            // before this check runs.
            if (IsParameterEmpty("data", true))
                return false;
            RemoveParameterIfEmpty("eventCohortUniqueId");

            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new PlayerRecordingSetResponse();
            return Response.handleResponse(www, parameters);
        }
    }

    public class PlayerRecordingSetResponse : Response
    {
        public override bool doHandleResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Data = JsonUtility.FromJson<PlayerRecordingSetData>(www.downloadHandler.text);
            return Data != null;
        }
    }

    public class PlayerRecordingSetData
    {
        /// <summary>
        /// Here type is a plain int, not the RecordingType enum used in PlayerRecordingHeader.
        /// </summary>
        public int type;
        public string label;
    }
}
