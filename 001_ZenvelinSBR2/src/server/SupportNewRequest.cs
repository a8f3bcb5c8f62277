/*
 * Files a support request through "support/request/new". email, details, device, saveGame,
 * gameVersion and osVersion must all be non-empty, or prepareRequest returns false at the first
 * missing one. The reply is parsed into SupportRequestNewData, which holds the id of the created
 * support request.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    public class SupportNewRequest : Request
    {
        public SupportNewRequest(string baseUrl, string apiKey, string version) : base(baseUrl, apiKey, version)
        {
        }

        protected override bool prepareRequest()
        {
            url = baseUrl + "support/request/new";

            if (IsParameterEmpty("email", true))
                return false;
            if (IsParameterEmpty("details", true))
                return false;
            if (IsParameterEmpty("device", true))
                return false;
            if (IsParameterEmpty("saveGame", true))
                return false;
            if (IsParameterEmpty("gameVersion", true))
                return false;
            if (IsParameterEmpty("osVersion", true))
                return false;

            return true;
        }

        protected override bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            // The response class is named SupportRequestNewResponse, while Server builds this
            // request from SupportRequestNew.
            Response = new SupportRequestNewResponse();
            return Response.handleResponse(www, parameters);
        }
    }

    public class SupportRequestNewResponse : Response
    {
        public override bool doHandleResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Data = JsonUtility.FromJson<SupportRequestNewData>(www.downloadHandler.text);
            return Data != null;
        }
    }

    public class SupportRequestNewData
    {
        /// <summary>
        /// A reply that parses but has no supportRequestId still yields a non-null Data, with this
        /// field left null.
        /// </summary>
        public string supportRequestId;
    }
}
