/*
 * Fetches one stored recording through "player/recording/get", chosen by player uniqueId, label
 * and type, with an optional event cohort id. The reply holds a header plus the recording as a
 * Base64 string. The response parses it into PlayerRecordingGetData and decodes that string into a
 * Recording object straight away, so callers read the ready recording field.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    public class PlayerRecordingGetRequest : Request
    {
        public PlayerRecordingGetRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "player/recording/get";

            if (IsParameterEmpty("uniqueId", true))
                return false;
            if (IsParameterEmpty("label", true))
                return false;
            if (IsParameterEmpty("type", true))
                return false;
            // eventCohortUniqueId is optional: when empty it is dropped and preparation still
            // succeeds.
            RemoveParameterIfEmpty("eventCohortUniqueId");

            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new PlayerRecordingGetResponse();
            return Response.handleResponse(www, parameters);
        }
    }

    public class PlayerRecordingGetResponse : Response
    {
        public override bool doHandleResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Data = JsonUtility.FromJson<PlayerRecordingGetData>(www.downloadHandler.text);
            (Data as PlayerRecordingGetData).DecodeRecording();
            return Data != null;
        }
    }

    [System.Serializable]
    public class PlayerRecordingGetData
    {
        public PlayerRecordingHeader header;
        public string recordingBase64;
        /// <summary>
        /// NonSerialized, so JsonUtility neither reads nor writes it; it is filled only by
        /// DecodeRecording.
        /// </summary>
        [System.NonSerialized] public Recording recording;

        public Recording DecodeRecording()
        {
            // The Base64 text is decoded to a JSON string and parsed into a Recording. The result
            // is cached in recording and also returned.
            recording = JsonUtility.FromJson<Recording>(Request.Base64Decode(recordingBase64));
            return recording;
        }
    }
}
