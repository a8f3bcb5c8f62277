// Stand-in for UnityEngine.Networking.UnityWebRequest over HttpClient: the request really goes
// out; its result, code, error and downloaded body are filled when the HTTP call ends, and the
// request (with its AsyncOperation) turns done on the main loop, where coroutines and awaits poll it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        CancellationTokenSource cancel;
        UnityWebRequestAsyncOperation operation;
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds before the request is given up; 0 waits for ever.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data) { contentType = WWWForm.ContentType });

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            var context = EngineLoop.SyncContext;
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
            if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                if (uploadHandler.contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            foreach (var kv in headers)
                if (!message.Headers.TryAddWithoutValidation(kv.Key, kv.Value)) message.Content?.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
            Task.Run(() => Run(message, cancel.Token)).ContinueWith(_ =>
            {
                if (context != null) context.Post(__ => Finish(), null); else Finish();
            });
            return operation;
        }

        async Task Run(HttpRequestMessage message, CancellationToken token)
        {
            try
            {
                using (var response = await client.SendAsync(message, token).ConfigureAwait(false))
                {
                    responseCode = (long)response.StatusCode;
                    var body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    if (downloadHandler != null) downloadHandler.data = body;
                    if (response.IsSuccessStatusCode) result = Result.Success;
                    else { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase; }
                }
            }
            catch (OperationCanceledException) { result = Result.ConnectionError; error = "Request timeout"; }
            catch (Exception e) { result = Result.ConnectionError; error = "Cannot connect to destination host (" + e.Message + ")"; }
            finally { message.Dispose(); }
        }

        void Finish()
        {
            isDone = true;
            operation.isDone = true;
        }

        /// <summary>
        /// Dispose here only releases the cancellation source and leaves both handlers as they are,
        /// whereas Unity by default also disposes the download and upload handlers.
        /// </summary>
        public void Dispose() => cancel?.Dispose();

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    /// <summary>Stand-in for WWWForm: fields sent url-encoded, as Unity does for a form without files.</summary>
    public class WWWForm
    {
        internal const string ContentType = "application/x-www-form-urlencoded";
        readonly List<string> pairs = new List<string>();
        public void AddField(string fieldName, string value) => pairs.Add(WebUtility.UrlEncode(fieldName) + "=" + WebUtility.UrlEncode(value ?? ""));
        public byte[] data => System.Text.Encoding.UTF8.GetBytes(string.Join("&", pairs));
    }

    public abstract class DownloadHandler : IDisposable
    {
        byte[] bytes;
        public byte[] data { get => bytes; internal set => bytes = value; }
        public string text => bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes);
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
