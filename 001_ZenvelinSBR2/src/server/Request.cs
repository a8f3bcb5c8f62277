using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Zenvelin.SBR2.server
{
    public delegate void OnServerResponse(Request request, Response response);

    /// <summary>
    /// Lifecycle of a request, from New through Loading to Error or SuccessHttp. SuccessHttp covers
    /// the HTTP layer only, so the server payload may still report an error.
    /// </summary>
    public enum RequestState
    {
        New,
        Loading,
        Error,
        SuccessHttp
    }

    /// <summary>
    /// RequestFailed means the transport failed. InvalidParameters means the request was rejected
    /// before it was sent.
    /// </summary>
    public enum RequestError
    {
        None,
        RequestFailed,
        InvalidParameters
    }

    /// <summary>
    /// Base of every call: collects form parameters, lets the subclass set the url and check
    /// them, POSTs them (plus apiKey and version) and lets the subclass parse the reply.
    /// </summary>
    public abstract class Request
    {
        protected string baseUrl;
        protected string apiKey;
        protected string version;
        protected string url;
        protected Dictionary<string, string> parameters = new Dictionary<string, string>();
        protected string requestErrorMessage;

        /// <summary>In seconds; 0 waits without limit.</summary>
        public int Timeout = 30;
        /// <summary>Set once the reply was handled or the request was rejected or failed.</summary>
        public bool Finished;
        public RequestState State = RequestState.New;
        public RequestError ErrorType = RequestError.None;
        public Response Response { get; set; }

        /// <summary>A request that is never sent, e.g. to report a failure made on the client.</summary>
        protected Request() { }

        protected Request(string baseUrl, string apiKey, string version)
        {
            this.baseUrl = baseUrl;
            this.apiKey = apiKey;
            this.version = version;
        }

        /// <summary>Sets url and checks the parameters; false rejects the request.</summary>
        protected abstract bool prepareRequest();

        /// <summary>Builds Response from the reply; false if the reply was not understood.</summary>
        protected abstract bool prepareResponse(UnityWebRequest www, Dictionary<string, string> parameters);

        /// <param name="overwrite">Replace a value already added under key.</param>
        /// <param name="keepEmpty">Keep a null or empty value; otherwise it is not added (and an older one is dropped).</param>
        public void AddParameter(string key, string value, bool overwrite, bool keepEmpty)
        {
            if (string.IsNullOrEmpty(value) && !keepEmpty)
                parameters.Remove(key);
            else if (overwrite || !parameters.ContainsKey(key))
                parameters[key] = value ?? "";
        }

        public void AddParameter(string key, int value)
        {
            AddParameter(key, value.ToString(CultureInfo.InvariantCulture), true, false);
        }

        public void AddParameter(string key, float value)
        {
            AddParameter(key, value.ToString(CultureInfo.InvariantCulture), true, false);
        }

        public void AddParameter(string key, bool value)
        {
            AddParameter(key, value ? "1" : "0", true, false);
        }

        /// <summary>Strings and numbers as text, anything else as its JSON.</summary>
        public void AddParameter(string key, object value)
        {
            string text = value as string;
            if (text == null && value != null)
                text = value is IConvertible c ? c.ToString(CultureInfo.InvariantCulture) : JsonUtility.ToJson(value);
            AddParameter(key, text, true, false);
        }

        /// <summary>True if required and the value is missing or empty.</summary>
        protected bool IsParameterEmpty(string key, bool required)
        {
            string value;
            return required && (!parameters.TryGetValue(key, out value) || string.IsNullOrEmpty(value));
        }

        protected void RemoveParameterIfEmpty(string key)
        {
            string value;
            if (parameters.TryGetValue(key, out value) && string.IsNullOrEmpty(value))
                parameters.Remove(key);
        }

        /// <summary>Checks and sends the request on the host's coroutines; callback runs once it is Finished.</summary>
        public void Send(MonoBehaviour host, OnServerResponse callback)
        {
            if (!prepareRequest())
            {
                SetRequestError(RequestError.InvalidParameters);
                callback?.Invoke(this, Response);
                return;
            }
            host.StartCoroutine(send(callback));
        }

        protected IEnumerator send(OnServerResponse callback)
        {
            State = RequestState.Loading;
            var form = new WWWForm();
            foreach (var parameter in parameters)
                form.AddField(parameter.Key, parameter.Value);
            form.AddField("apiKey", apiKey ?? "");
            form.AddField("version", version ?? "");

            using (var www = UnityWebRequest.Post(url, form))
            {
                www.timeout = Timeout;
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    State = RequestState.Error;
                    ErrorType = RequestError.RequestFailed;
                    requestErrorMessage = www.error;
                }
                else
                {
                    State = RequestState.SuccessHttp;
                    if (!prepareResponse(www, parameters))
                        requestErrorMessage = "The reply could not be read.";
                }
            }

            Finished = true;
            callback?.Invoke(this, Response);
        }

        /// <summary>The HTTP call worked and the server sent data, not an error.</summary>
        public bool IsSuccess()
        {
            return State == RequestState.SuccessHttp && Response != null && Response.isSuccess();
        }

        public T GetData<T>() where T : class
        {
            return Response?.GetData<T>();
        }

        /// <summary>The server's (or client's) error code, else the request error, else null.</summary>
        public string GetError()
        {
            if (Response != null && Response.Error != null)
                return Response.Error;
            if (ErrorType != RequestError.None)
                return ErrorType.ToString();
            return IsSuccess() || !Finished ? null : "invalidResponse";
        }

        public string GetErrorMessage()
        {
            if (Response != null && Response.ErrorMessage != null)
                return Response.ErrorMessage;
            return requestErrorMessage;
        }

        /// <summary>Marks the request as failed and finished without sending it.</summary>
        public void SetRequestError(RequestError error)
        {
            State = RequestState.Error;
            ErrorType = error;
            if (requestErrorMessage == null)
                requestErrorMessage = error == RequestError.InvalidParameters ? "Missing or empty parameters." : "The request failed.";
            Finished = true;
        }

        public async Task WaitUntilFinishedOrCancelled(CancellationToken ct)
        {
            while (!Finished && !ct.IsCancellationRequested)
                await Task.Yield();
        }

        public static string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>A null or empty text (a field the answer left out) gives "".</summary>
        public static string Base64Decode(string base64)
        {
            return string.IsNullOrEmpty(base64) ? "" : Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}
