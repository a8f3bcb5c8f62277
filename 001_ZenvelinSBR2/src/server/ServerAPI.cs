using Zenvelin.Helpers;
using System;
using UnityEngine;

namespace Zenvelin.SBR2.server
{
    /// <summary>
    /// Thin MonoBehaviour wrapper around Server. Each call passes this component as the host for
    /// the request and turns the two-argument server callback into a one-argument one that carries
    /// only the Request.
    /// </summary>
    public class ServerAPI : MonoBehaviour
    {
        protected Server server;

        /// <summary>
        /// The one and only static instance reference. Although using scene objects in the are not considered realymkosher than you could have multiple instances per scene right?
        /// </summary>
        protected static ServerAPI instance;

        /// <summary>
        /// Is online is true if we have a working connection to the zenvelin server.
        /// This is public for debug and monitoring reasons only.
        /// </summary>
        public static bool IsOnline = false;

        /// <summary>
        /// Offline mode is a late addition and is intended to bypass all requests for debug reasons BEFORE flight.
        /// Debug settings in the server object don't do this.
        /// </summary>
        public static bool OfflineMode = false;

        /// <summary>
        /// Lazily builds the Server on first access. Any call that reaches Server therefore also
        /// resets OfflineMode and IsOnline, through SetupServer.
        /// </summary>
        protected Server Server
        {
            get
            {
                if (server == null)
                {
                    // SetupServer copies Config.OfflineMode into the static flag, so OfflineMode
                    // is only reliable after this getter has run once.
                    server = SetupServer();
                }
                return server;
            }
        }

        /// <summary>
        /// There should be only one @server object with the @server tag. Use it only.
        /// </summary>
        public static ServerAPI Instance
        {
            get
            {
                if (instance == null)
                {
                    // The lookup runs only while no instance is cached. If no object tagged
                    // "server" exists, instance stays null and the next line throws.
                    instance = Utils.FindObjectWithTag<ServerAPI>("server");
                }

                // Reading instance.Server here forces the lazy setup, so OfflineMode is loaded
                // from Config before the warning check.
                if(instance.Server!=null && OfflineMode)
                    Debug.LogWarning("Server Api is in OFFLINE MODE.");

                return instance;
            }
        }

        /// <summary>Never the fixed address: the setting SBR2_SERVER_URL, else the local stand-in server.</summary>
        public static string SettingUrl =>
            (Environment.GetEnvironmentVariable("SBR2_SERVER_URL") is string url && url.Length > 0 ? url : "http://127.0.0.1:8765").TrimEnd('/') + "/";

        /// <summary>
        /// Every call returns a new Server and overwrites the static OfflineMode and IsOnline
        /// flags. IsOnline stays false until UpdateIsOnline gets a successful reply.
        /// </summary>
        public Server SetupServer()
        {
            Server server = new Server();

            server.ApiKey = "YOUR_API_KEY";
            server.Url = "http://192.168.1.120/sbr2-server/sf/public/api/";
            server.Url = SettingUrl;

            OfflineMode = Config.OfflineMode;
            IsOnline = false;

            return server;
        }

        /// <summary>
        /// In offline mode no request is sent and onComplete is never invoked. Callers get an
        /// already finished PingRequest instead.
        /// </summary>
        public Request UpdateIsOnline(Action<bool> onComplete = null, int timeoutInSec = 5)
        {
            if (OfflineMode)
            {
                IsOnline = false;
                // Finished is set so that callers waiting on the request stop at once instead of
                // waiting for a response that will never come.
                return new PingRequest(null, null, null) { Finished = true };
            }

            return Server.Ping(this, timeoutInSec, (request, response) =>
            {
                // Only the request outcome is checked, so any reply the request treats as a
                // success counts as online. A timeout after timeoutInSec marks the game offline.
                IsOnline = request.IsSuccess();

                onComplete?.Invoke(IsOnline);
            });
        }

        /// <summary>
        /// A simple ping. Used to determine if the server still responds.
        /// </summary>
        public Request Ping(Action<Request> onComplete = null, int timeoutInSec = 10)
        {
            // Unlike UpdateIsOnline, this neither checks OfflineMode nor updates IsOnline. Its
            // default timeout is 10 s, not 5 s.
            return Server.Ping(this, timeoutInSec, (req, res) => onComplete?.Invoke(req));
        }

        public Request PlayerNew(string name, string uniqueId, string playerKey, Action<Request> onComplete = null)
        {
            return Server.PlayerNew(this, name, uniqueId, playerKey, (req, res) => onComplete?.Invoke(req));
        }

        public Request PlayerNameGet(string uniqueId, string playerKey = null, Action<Request> onComplete = null)
        {
            return Server.PlayerNameGet(this, uniqueId, playerKey, (req, res) => onComplete?.Invoke(req));
        }

        public Request PlayerNameSet(string uniqueId, string playerKey, string name, Action<Request> onComplete = null)
        {
            return Server.PlayerNameSet(this, uniqueId, playerKey, name, (req, res) => onComplete?.Invoke(req));
        }

        public Request PlayerMessages(string uniqueId, string playerKey, Action<Request> onComplete = null)
        {
            return Server.PlayerMessages(this, uniqueId, playerKey, (req, res) => onComplete?.Invoke(req));
        }

        public Request SaveGameGet(string uniqueId, string playerKey, Action<Request> onComplete = null)
        {
            return Server.SaveGameGet(this, uniqueId, playerKey, (req, res) => onComplete?.Invoke(req));
        }

        public Request SaveGameSet(string uniqueId, string playerKey, bool ignoreIncrement, SaveGame saveGame, Action<Request> onComplete = null)
        {
            return Server.SaveGameSet(this, uniqueId, playerKey, ignoreIncrement, saveGame, (req, res) => onComplete?.Invoke(req));
        }

        /// <summary>
        /// Sets a recording on the server. If an event id was given then this will try to set the nr 
        /// in the cohort (determined by the event cohort uniqueId) as the player's recording. 
        /// </summary>
        /// <param name="eventCohortUniqueId">Must be an empty string if not associated with an event.</param>
        public Request RecordingSet(string uniqueId, string playerKey, string eventCohortUniqueId, Recording recording, Action<Request> onComplete = null)
        {
            return Server.PlayerRecordingSet(this, uniqueId, playerKey, eventCohortUniqueId, recording, (req, res) => onComplete?.Invoke(req));
        }

        /// <summary>
        /// Gets a recording from the server by label and type.
        /// </summary>
        /// <param name="eventCohortUniqueId">A uniqueId computed for each cohort via an algorithm. Must be given by the caller and has to be the same for all players in the tournament.</param>
        public Request RecordingGet(string uniqueId, string label, Recording.RecordingType type, string eventCohortUniqueId, Action<Request> onComplete = null)
        {
            return Server.PlayerRecordingGet(this, uniqueId, label, type, eventCohortUniqueId, (req, res) => onComplete?.Invoke(req));
        }

        public Request RecordingHeaders(string uniqueId, Action<Request> onComplete = null)
        {
            // Both trailing arguments are null, so headers are requested by player id alone.
            return Server.PlayerRecordingHeaders(this, uniqueId, null, null, (req, res) => onComplete?.Invoke(req));
        }

        public Request RecordingsDifficulty(string label, Recording.RecordingType type, float difficulty, bool headersOnly, Action<Request> onComplete = null)
        {
            return Server.RecordingsDifficulty(this, label, type, difficulty, headersOnly, (req, res) => onComplete?.Invoke(req));
        }

        public Request RecordingsValue(string label, Recording.RecordingType type, int value, bool headersOnly, Action<Request> onComplete = null)
        {
            return Server.RecordingsValue(this, label, type, value, headersOnly, (req, res) => onComplete?.Invoke(req));
        }

        public Request SendSupportRequest(string email, string text, Action<Request> onComplete = null)
        {
            string deviceModel = SystemInfo.deviceModel;
            // Device data is always an empty JSON object "{}" encoded in Base64, which gives
            // "e30=".
            string deviceData = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{}"));
            // The version string is fixed and is not read from the build.
            string appVersion = "0.1";
            string operatingSystem = SystemInfo.operatingSystem;
            return Server.SupportRequestNew(this, email, text, deviceModel, deviceData, appVersion, operatingSystem, (req, res) => onComplete?.Invoke(req));
        }

        public Request NewsletterNew(string email, string source, Action<Request> onComplete = null)
        {
            return Server.NewsletterNew(this, email, source, (req, res) => onComplete?.Invoke(req));
        }

        public Request Events(Action<Request> onComplete = null)
        {
            return Server.Events(this, (req, res) => onComplete?.Invoke(req));
        }

        public Request EventJoin(string eventUniqueId, string uniqueId, string playerKey, Action<Request> onComplete = null)
        {
            return Server.EventJoin(this, eventUniqueId, uniqueId, playerKey, (req, res) => onComplete?.Invoke(req));
        }

        public Request EventPlayerCohortId(string eventUniqueId, string uniqueId, string playerKey, Action<Request> onComplete = null)
        {
            return Server.EventPlayerCohortId(this, eventUniqueId, uniqueId, playerKey, (req, res) => onComplete?.Invoke(req));
        }

        public Request EventCohort(string eventUniqueId, string eventCohortUniqueId, Action<Request> onComplete = null)
        {
            return Server.EventCohort(this, eventUniqueId, eventCohortUniqueId, (req, res) => onComplete?.Invoke(req));
        }

        public Request EventParticipationDataGet(string eventUniqueId, string playerUniqueId, Action<Request> onComplete = null)
        {
            return Server.EventParticipationDataGet(this, eventUniqueId, playerUniqueId, (req, res) => onComplete?.Invoke(req));
        }

        public Request EventParticipationDataSet(string eventUniqueId, string playerUniqueId, string playerKey, int value, int dataType, object data, Action<Request> onComplete = null)
        {
            return Server.EventParticipationDataSet(this, eventUniqueId, playerUniqueId, playerKey, value, dataType, data, (req, res) => onComplete?.Invoke(req));
        }
    }
}
