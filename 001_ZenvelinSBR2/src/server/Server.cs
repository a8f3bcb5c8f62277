/*
 * Client entry point for the game server. Each method builds one typed request from the stored Url
 * and ApiKey and the VERSION constant, adds that call's parameters, and starts the request with
 * the given MonoBehaviour. It then returns the request at once, so the caller can keep it or wait
 * for the callback. The two methods whose encoding can throw, SaveGameSet and PlayerRecordingSet,
 * do their work inside a try block. On any exception they build a failed response, mark the
 * request failed and invoke the callback straight away.
 */
using UnityEngine;
using Zenvelin.SBR2.server;

namespace Zenvelin.SBR2.server
{
    public class Server
    {
        /// <summary>
        /// Passed as the version argument of every request built here.
        /// </summary>
        public const string VERSION = "1.*";

        /// <summary>
        /// Url and ApiKey are read on each call, so changing them affects only requests made
        /// afterwards.
        /// </summary>
        public string Url;
        public string ApiKey;

        /// <summary>
        /// Timeout is set in the object initializer, so it is already in place when Send starts the
        /// request.
        /// </summary>
        public Request Ping(MonoBehaviour monoForCoroutine, int timeoutInSec, OnServerResponse callback = null)
        {
            var request = new PingRequest(Url, ApiKey, VERSION) { Timeout = timeoutInSec };
            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// All three values default to null and are optional here; PlayerNewRequest drops the empty
        /// ones before sending.
        /// </summary>
        public Request PlayerNew(MonoBehaviour monoForCoroutine, string name = null, string uniqueId = null, string playerKey = null, OnServerResponse callback = null)
        {
            PlayerNewRequest request = new PlayerNewRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("name", name, true, false);
            request.AddParameter("uniqueId", uniqueId, true, false);
            request.AddParameter("playerKey", playerKey, true, false);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// playerKey defaults to null, so it can be left out; only uniqueId has to be given.
        /// </summary>
        public Request PlayerNameGet(MonoBehaviour monoForCoroutine, string uniqueId, string playerKey = null, OnServerResponse callback = null)
        {
            PlayerNameGetRequest request = new PlayerNameGetRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("uniqueId", uniqueId, true, false);
            request.AddParameter("playerKey", playerKey, true, false);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// PlayerNameSetRequest requires all three values, so a null or empty one makes its
        /// preparation return false.
        /// </summary>
        public Request PlayerNameSet(MonoBehaviour monoForCoroutine, string uniqueId, string playerKey, string name, OnServerResponse callback = null)
        {
            PlayerNameSetRequest request = new PlayerNameSetRequest(Url, ApiKey, VERSION);

            // Add parameters
            request.AddParameter("uniqueId", uniqueId, true, false);
            request.AddParameter("playerKey", playerKey, true, false);
            request.AddParameter("name", name, true, false);

            // Send request
            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// Sends the player's id and key; the reply type is decided by PlayerMessagesRequest.
        /// </summary>
        public Request PlayerMessages(MonoBehaviour monoForCoroutine, string uniqueId, string playerKey, OnServerResponse callback = null)
        {
            PlayerMessagesRequest request = new PlayerMessagesRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("uniqueId", uniqueId, true, false);
            request.AddParameter("playerKey", playerKey, true, false);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// SaveGameGetRequest requires both uniqueId and playerKey.
        /// </summary>
        public Request SaveGameGet(MonoBehaviour monoForCoroutine, string uniqueId, string playerKey, OnServerResponse callback = null)
        {
            SaveGameGetRequest request = new SaveGameGetRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("uniqueId", uniqueId, true, false);
            request.AddParameter("playerKey", playerKey, true, false);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// Serializes the whole SaveGame with JsonUtility, Base64-encodes the JSON and sends it
        /// together with the game's Increment counter and the ignoreIncrement flag.
        /// </summary>
        public Request SaveGameSet(MonoBehaviour monoForCoroutine, string uniqueId, string playerKey, bool ignoreIncrement, SaveGame saveGame, OnServerResponse callback = null)
        {
            SaveGameSetRequest request = new SaveGameSetRequest(Url, ApiKey, VERSION);

            try
            {
                // Increment is read before any encoding, so a null saveGame throws here and ends
                // in the catch below.
                string increment = saveGame.Increment.ToString();
                // The bool is sent as text, true as "1" and false as "0". Both strings are
                // non-empty, so SaveGameSetRequest's check passes for either value.
                string ignoreIncrementStr = ignoreIncrement ? "1" : "0";
                string data = Request.Base64Encode(JsonUtility.ToJson(saveGame));

                // Add parameters - empty ones are removed automatically.
                request.AddParameter("uniqueId", uniqueId, true, false);
                request.AddParameter("playerKey", playerKey, true, false);
                request.AddParameter("increment", increment, true, false);
                request.AddParameter("ignoreIncrement", ignoreIncrementStr, true, false);
                request.AddParameter("data", data, true, false);

                // Send is inside the try, so an exception thrown while starting the request also
                // becomes the failed response below.
                request.Send(monoForCoroutine, callback);
            }
            catch (System.Exception)
            {
                // The failed response has Error set and Data null, so isSuccess() on it returns
                // false, just like a server error.
                var failedResponse = new SaveGameSetResponse();
                failedResponse.Error = "savegameSetFailed";
                failedResponse.ErrorMessage = "Savegame set failed on client (probably json encode or base64 failed).";
                failedResponse.Data = null;

                request.Response = failedResponse;
                // The request is marked failed and the callback runs synchronously, before this
                // method returns.
                request.SetRequestError(RequestError.RequestFailed);
                if (callback != null)
                    callback.Invoke(request, failedResponse);
            }

            return request;
        }

        /// <summary>
        /// Uses the same pattern as SaveGameSet: the recording becomes Base64 JSON, its label, type
        /// and value are sent alongside, and any exception is reported through a failed
        /// PlayerRecordingSetResponse.
        /// </summary>
        public Request PlayerRecordingSet(MonoBehaviour monoForCoroutine, string uniqueId, string playerKey, string eventCohortUniqueId, Recording recording, OnServerResponse callback = null)
        {
            PlayerRecordingSetRequest request = new PlayerRecordingSetRequest(Url, ApiKey, VERSION);

            try
            {
                string data = Request.Base64Encode(JsonUtility.ToJson(recording));

                // Add parameters - empty ones are removed automatically.
                request.AddParameter("uniqueId", uniqueId, true, false);
                request.AddParameter("playerKey", playerKey, true, false);
                // An empty eventCohortUniqueId is removed by PlayerRecordingSetRequest rather than
                // rejected.
                request.AddParameter("eventCohortUniqueId", eventCohortUniqueId, true, false);
                request.AddParameter("label", recording.Label, true, false);
                // The type goes as the enum's integer value, e.g. a RecordingType worth 2 is sent
                // as 2. value is whatever GetValue returns for this recording.
                request.AddParameter("type", (int)recording.Type);
                request.AddParameter("value", recording.GetValue());
                request.AddParameter("data", data, true, false);

                request.Send(monoForCoroutine, callback);
            }
            catch (System.Exception)
            {
                var failedResponse = new PlayerRecordingSetResponse();
                failedResponse.Error = "playerRecordingNewFailed";
                failedResponse.ErrorMessage = "Recording new failed on client (probably json encode or base64 failed).";
                failedResponse.Data = null;

                request.Response = failedResponse;
                request.SetRequestError(RequestError.RequestFailed);
                if (callback != null)
                    callback.Invoke(request, failedResponse);
            }

            return request;
        }

        /// <summary>
        /// label and type pick the recording. eventCohortUniqueId is optional and is removed by the
        /// request when empty.
        /// </summary>
        public Request PlayerRecordingGet(MonoBehaviour monoForCoroutine, string uniqueId, string label, Recording.RecordingType type, string eventCohortUniqueId, OnServerResponse callback = null)
        {
            PlayerRecordingGetRequest request = new PlayerRecordingGetRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("uniqueId", uniqueId, true, false);
            request.AddParameter("label", label, true, false);
            request.AddParameter("type", (int)type);
            request.AddParameter("eventCohortUniqueId", eventCohortUniqueId, true, false);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// label and type are optional filters added only when given. With a null type and an empty
        /// label, the request carries uniqueId alone.
        /// </summary>
        public Request PlayerRecordingHeaders(MonoBehaviour monoForCoroutine, string uniqueId, string label = null, Recording.RecordingType? type = null, OnServerResponse callback = null)
        {
            PlayerRecordingHeadersRequest request = new PlayerRecordingHeadersRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("uniqueId", uniqueId, true, false);
            if (!string.IsNullOrEmpty(label))
            {
                request.AddParameter("label", label, true, false);
            }
            // Testing the nullable first means a missing type is left out instead of being sent as
            // 0.
            if (type != null)
            {
                request.AddParameter("type", (int)type);
            }

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// difficulty is added as a float and headersOnly as a bool. RecordingsDifficultyRequest
        /// checks only label, type and headersOnly.
        /// </summary>
        public Request RecordingsDifficulty(MonoBehaviour monoForCoroutine, string label, Recording.RecordingType type, float difficulty, bool headersOnly, OnServerResponse callback = null)
        {
            RecordingsDifficultyRequest request = new RecordingsDifficultyRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("label", label, true, false);
            request.AddParameter("type", (int)type);
            request.AddParameter("difficulty", difficulty);
            request.AddParameter("headersOnly", headersOnly);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// This method also uses RecordingsDifficultyRequest and so reaches the same
        /// "recordings/difficulty" path. It differs only by sending an int value in place of
        /// difficulty.
        /// </summary>
        public Request RecordingsValue(MonoBehaviour monoForCoroutine, string label, Recording.RecordingType type, int value, bool headersOnly, OnServerResponse callback = null)
        {
            RecordingsDifficultyRequest request = new RecordingsDifficultyRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("label", label, true, false);
            request.AddParameter("type", (int)type);
            request.AddParameter("value", value);
            request.AddParameter("headersOnly", headersOnly);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// SupportNewRequest requires every field, including saveGame, which is passed in as an
        /// already prepared string.
        /// </summary>
        public Request SupportRequestNew(MonoBehaviour monoForCoroutine, string email, string details, string device, string saveGame, string gameVersion, string osVersion, OnServerResponse callback = null)
        {
            SupportNewRequest request = new SupportNewRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("email", email, true, false);
            request.AddParameter("details", details, true, false);
            request.AddParameter("device", device, true, false);
            request.AddParameter("saveGame", saveGame, true, false);
            request.AddParameter("gameVersion", gameVersion, true, false);
            request.AddParameter("osVersion", osVersion, true, false);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// email and source are the only parameters; the checks on them belong to
        /// NewsletterNewRequest.
        /// </summary>
        public Request NewsletterNew(MonoBehaviour monoForCoroutine, string email, string source, OnServerResponse callback = null)
        {
            NewsletterNewRequest request = new NewsletterNewRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("email", email, true, false);
            request.AddParameter("source", source, true, false);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// No parameters are added before sending.
        /// </summary>
        public Request Events(MonoBehaviour monoForCoroutine, OnServerResponse callback = null)
        {
            EventsRequest request = new EventsRequest(Url, ApiKey, VERSION);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// The player id is sent under the key "uniqueId", the same key the other player calls use.
        /// </summary>
        public Request EventJoin(MonoBehaviour monoForCoroutine, string eventUniqueId, string playerUniqueId, string playerKey, OnServerResponse callback = null)
        {
            EventJoinRequest request = new EventJoinRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("eventUniqueId", eventUniqueId, true, false);
            request.AddParameter("uniqueId", playerUniqueId, true, false);
            request.AddParameter("playerKey", playerKey, true, false);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// Takes the same three values as EventJoin and sends them under the same keys.
        /// </summary>
        public Request EventPlayerCohortId(MonoBehaviour monoForCoroutine, string eventUniqueId, string playerUniqueId, string playerKey, OnServerResponse callback = null)
        {
            EventPlayerCohortIdRequest request = new EventPlayerCohortIdRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("eventUniqueId", eventUniqueId, true, false);
            request.AddParameter("uniqueId", playerUniqueId, true, false);
            request.AddParameter("playerKey", playerKey, true, false);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// No player id or key is sent; the call needs only the event id and the cohort id.
        /// </summary>
        public Request EventCohort(MonoBehaviour monoForCoroutine, string eventUniqueId, string eventCohortUniqueId, OnServerResponse callback = null)
        {
            EventCohortRequest request = new EventCohortRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("eventUniqueId", eventUniqueId, true, false);
            request.AddParameter("eventCohortUniqueId", eventCohortUniqueId, true, false);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// Reads participation data by event id and player id; no playerKey is sent.
        /// </summary>
        public Request EventParticipationDataGet(MonoBehaviour monoForCoroutine, string eventUniqueId, string playerUniqueId, OnServerResponse callback = null)
        {
            EventParticipationDataGetRequest request = new EventParticipationDataGetRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("eventUniqueId", eventUniqueId, true, false);
            request.AddParameter("uniqueId", playerUniqueId, true, false);

            request.Send(monoForCoroutine, callback);
            return request;
        }

        /// <summary>
        /// value and dataType are added as ints and data as a plain object, so its text form
        /// depends on AddParameter.
        /// </summary>
        public Request EventParticipationDataSet(MonoBehaviour monoForCoroutine, string eventUniqueId, string playerUniqueId, string playerKey, int value, int dataType, object data, OnServerResponse callback = null)
        {
            EventParticipationDataSetRequest request = new EventParticipationDataSetRequest(Url, ApiKey, VERSION);

            // Add parameters - empty ones are removed automatically.
            request.AddParameter("eventUniqueId", eventUniqueId, true, false);
            request.AddParameter("uniqueId", playerUniqueId, true, false);
            request.AddParameter("playerKey", playerKey, true, false);
            request.AddParameter("value", value);
            request.AddParameter("dataType", dataType);
            request.AddParameter("data", data);

            request.Send(monoForCoroutine, callback);
            return request;
        }
    }
}
