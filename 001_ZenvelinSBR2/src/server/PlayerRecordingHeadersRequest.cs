/*
 * Lists the recording headers of one player through "player/recording/headers". Only uniqueId is
 * checked here; Server adds label and type only when the caller supplies them. The reply is parsed
 * into PlayerRecordingHeadersData, an array of PlayerRecordingHeader summaries that carry no
 * recording bodies.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    public class PlayerRecordingHeadersRequest : Request
    {
        public PlayerRecordingHeadersRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "player/recording/headers";

            if (IsParameterEmpty("uniqueId", true))
                return false;

            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new PlayerRecordingHeadersResponse();
            return Response.handleResponse(www, parameters);
        }
    }

    public class PlayerRecordingHeadersResponse : Response
    {
        public override bool doHandleResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Data = JsonUtility.FromJson<PlayerRecordingHeadersData>(www.downloadHandler.text);
            return Data != null;
        }
    }

    /// <summary>
    /// This header shape is also nested inside the get and difficulty replies. It is Serializable
    /// so that JsonUtility can fill it as a nested object and as an array element.
    /// </summary>
    [System.Serializable]
    public class PlayerRecordingHeader
    {
        public string playerUniqueId;
        public string playerName;
        public string recordingLabel;
        /// <summary>
        /// JsonUtility reads enum fields as integers, so the reply carries the numeric value of the
        /// type.
        /// </summary>
        public Recording.RecordingType recordingType;
        public int recordingValue;
        public bool recordingValid;
    }

    [System.Serializable]
    public class PlayerRecordingHeadersData
    {
        public PlayerRecordingHeader[] recordings;
    }
}
