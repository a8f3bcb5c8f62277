/*
 * Base reply handler shared by every request. handleResponse first parses the body as
 * ServerErrorData. When an error field is present, it records Error and ErrorMessage, clears Data
 * and still returns true. Otherwise it hands the body to the subclass's doHandleResponse. Any
 * exception is logged and turned into false, and callers use isSuccess to tell a server error from
 * good data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    public class Response
    {
        public string Error;
        public string ErrorMessage;

        public object Data;

        public bool handleResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            try
            {
                // Every body is parsed as an error object first. A normal reply has no error field
                // and falls through to the subclass parser.
                var data = JsonUtility.FromJson<ServerErrorData>(www.downloadHandler.text);
                if (data.error != null)
                {
                    Error = data.error;
                    ErrorMessage = data.errorMessage;
                    Data = null;
                    // Here true means the reply was handled, not that it succeeded; isSuccess
                    // reports false for it.
                    return true;
                }
                else
                {
                    try
                    {
                        return doHandleResponse(www, parameters);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogWarning("Server Response Error: " + e.Message);
                        return false;
                    }
                }
            }
            catch(System.Exception e)
            {
                Debug.LogError("Json decoding response root object failed. Error: " + e.Message + ", Data: " + www.downloadHandler.text);
                return false;
            }
        }

        public virtual bool doHandleResponse(UnityWebRequest www, Dictionary<string, string> parameters)
        {
            throw new NotImplementedException("doHandleResponse() has to be implemented in a derived class.");
        }

        public bool isSuccess()
        {
            // A handled server error gives false because Error is set. A parser that left Data
            // null also gives false.
            return Error == null && Data != null;
        }

        public T GetData<T>() where T : class
        {
            // Returns null when Data is null or of another type, e.g. GetData<SaveGameGetData>()
            // on a save-set reply.
            return Data as T;
        }
    }

    public class ServerErrorData
    {
        public string error;
        public string errorMessage;
    }
}
