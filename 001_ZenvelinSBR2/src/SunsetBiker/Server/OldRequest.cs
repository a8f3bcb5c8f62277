using UnityEngine;
using UnityEngine.Networking;

namespace SunsetBiker.Server
{
    public delegate void OnServerResponse(OldRequest request, OldResponse response);

    /// <summary>
    /// Legacy counterpart of the newer RequestState. It lives in another namespace, so both can
    /// exist side by side.
    /// </summary>
    public enum RequestState
    {
        NEW,
        LOADING,
        ERROR,
        SUCCESS
    }

    /// <summary>
    /// Legacy error codes, mirrored one to one by the newer RequestError.
    /// </summary>
    public enum RequestError
    {
        NONE,
        REQUEST_FAILED,
        INVALID_PARAMETERS
    }

    /// <summary>
    /// Legacy view of a request of the newer API, with the legacy state and error codes.
    /// </summary>
    public class OldRequest
    {
        public readonly Zenvelin.SBR2.server.Request Request;

        public OldRequest(Zenvelin.SBR2.server.Request request)
        {
            Request = request;
        }

        // The legacy enums mirror the newer ones member by member.
        public RequestState State
        {
            get { return (RequestState)(int)Request.State; }
        }

        public RequestError Error
        {
            get { return (RequestError)(int)Request.ErrorType; }
        }

        /// <summary>
        /// Transport only: the server may still have answered with an error.
        /// </summary>
        public bool isSuccess()
        {
            return State == RequestState.SUCCESS;
        }
    }
}
