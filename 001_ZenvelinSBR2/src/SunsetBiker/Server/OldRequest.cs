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
}
