/*
 * Serves the legacy API on top of the newer Server: each public method makes the newer call and
 * returns it wrapped in an OldRequest. The legacy callback is adapted by relay, which converts the
 * reply data into the legacy data type.
 */
using System;
using UnityEngine;

namespace SunsetBiker.Server
{
    /// <summary>
    /// Legacy API over the newer Server: the same calls, answered through the legacy callback
    /// with OldRequest and OldResponse.
    /// </summary>
    public class OldServer : Zenvelin.SBR2.server.Server
    {
        public const int PingTimeoutInSec = 10;

        public OldRequest Ping(MonoBehaviour monoForCoroutine, OnServerResponse callback)
        {
            // Ping's data goes back unchanged, and the legacy timeout of PingTimeoutInSec seconds
            // is passed to the newer Ping.
            return new OldRequest(Ping(monoForCoroutine, PingTimeoutInSec, relay(callback, data => data)));
        }

        public OldRequest SupportRequestNew(MonoBehaviour monoForCoroutine, string email, string details, string device, string saveGame, string gameVersion, string osVersion, OnServerResponse callback)
        {
            return new OldRequest(SupportRequestNew(monoForCoroutine, email, details, device, saveGame, gameVersion, osVersion,
                relay(callback, data => new OldSupportRequestNewData { supportRequestId = ((Zenvelin.SBR2.server.SupportRequestNewData)data).supportRequestId })));
        }

        public OldRequest NewsletterNew(MonoBehaviour monoForCoroutine, string email, string source, OnServerResponse callback)
        {
            return new OldRequest(NewsletterNew(monoForCoroutine, email, source,
                relay(callback, data => new OldNewsletterNewData { email = ((Zenvelin.SBR2.server.NewsletterNewData)data).email })));
        }

        /// <summary>
        /// Builds the newer callback: on each reply it wraps the request in an OldRequest and an
        /// OldResponse, whose Data is toLegacyData's result, or null when there is no data. A null
        /// legacy callback is skipped.
        /// </summary>
        protected Zenvelin.SBR2.server.OnServerResponse relay(OnServerResponse callback, Func<object, object> toLegacyData)
        {
            return (request, response) => callback?.Invoke(new OldRequest(request), new OldResponse(request, toLegacyData));
        }
    }
}
