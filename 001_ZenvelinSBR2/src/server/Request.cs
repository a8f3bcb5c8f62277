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
}
