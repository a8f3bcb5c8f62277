/*
 * Queries recordings by label and type through "recordings/difficulty". Server uses this same
 * request for both its difficulty and value queries, adding difficulty or value next to label,
 * type and headersOnly. The reply is parsed into RecordingsDifficultyData, and each entry's Base64
 * recording is decoded at once, so every entry carries a ready Recording.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    public class RecordingsDifficultyRequest : Request
    {
        public RecordingsDifficultyRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "recordings/difficulty";

            // Only headersOnly, label and type are checked; difficulty or value goes out without a
            // check.
            if (IsParameterEmpty("headersOnly", true))
                return false;
            if (IsParameterEmpty("label", true))
                return false;
            if (IsParameterEmpty("type", true))
                return false;

            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Response = new RecordingsDifficultyResponse();
            return Response.handleResponse(www, parameters);
        }
    }

    public class RecordingsDifficultyResponse : Response
    {
        public override bool doHandleResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Data = JsonUtility.FromJson<RecordingsDifficultyData>(www.downloadHandler.text);
            // A reply with no recordings array is still accepted: decoding is skipped and the
            // result depends only on Data.
            if (Data != null && (Data as RecordingsDifficultyData).recordings != null)
            {
                // If any one entry fails to decode, the exception leaves this loop and is caught
                // by handleResponse's inner catch. That makes the whole reply return false rather
                // than keep the entries already decoded.
                foreach (var data in (Data as RecordingsDifficultyData).recordings)
                {
                    data.DecodeRecording();
                }
            }
            return Data != null;
        }
    }

    /// <summary>
    /// Same fields and decoding as PlayerRecordingGetData, declared separately for the entries of
    /// this reply.
    /// </summary>
    [System.Serializable]
    public class RecordingsDifficultyEntryData
    {
        public PlayerRecordingHeader header;
        public string recordingBase64;
        [System.NonSerialized] public Recording recording;

        public Recording DecodeRecording()
        {
            recording = JsonUtility.FromJson<Recording>(Request.Base64Decode(recordingBase64));
            return recording;
        }
    }

    [System.Serializable]
    public class RecordingsDifficultyData
    {
        public RecordingsDifficultyEntryData[] recordings;
    }
}
