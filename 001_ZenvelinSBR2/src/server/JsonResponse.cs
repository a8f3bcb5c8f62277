using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Reply whose data is the whole JSON body read as T, for the requests that need no more.
    /// </summary>
    public class JsonResponse<T> : Response where T : class
    {
        public override bool doHandleResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            Data = JsonUtility.FromJson<T>(www.downloadHandler.text);
            return Data != null;
        }
    }
}
