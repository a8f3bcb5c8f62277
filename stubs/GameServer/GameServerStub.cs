// Stand-in for the game's web API: an HttpListener on 127.0.0.1 that answers the endpoints the
// client's request classes call (001_ZenvelinSBR2/src/server). Parameters come as an
// application/x-www-form-urlencoded POST body or in the query string; every answer is JSON
// computed from what was sent, and errors are {"error": code, "errorMessage": text} with HTTP 200.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using P = System.Collections.Generic.IDictionary<string, string>;

namespace Zenvelin.GameServer
{
    public class GameServerStub : IDisposable
    {
        public const string StateFileName = "gameserver.json";

        readonly string dataDir;
        readonly object gate = new object();
        readonly Dictionary<string, Func<P, object>> handlers;
        ServerState state = new ServerState();
        HttpListener listener;
        Thread loop;

        public string BaseUrl { get; private set; }

        /// <param name="dataDir">Folder for the state file; null keeps everything in memory.</param>
        public GameServerStub(string dataDir = null)
        {
            this.dataDir = string.IsNullOrEmpty(dataDir) ? null : dataDir;
            if (this.dataDir != null)
            {
                Directory.CreateDirectory(this.dataDir);
                string file = Path.Combine(this.dataDir, StateFileName);
                if (File.Exists(file))
                    state = JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(file)) ?? new ServerState();
            }

            handlers = new Dictionary<string, Func<P, object>>
            {
                { Endpoints.Ping, Ping },
                { Endpoints.PlayerNew, PlayerNew },
                { Endpoints.PlayerNameGet, PlayerNameGet },
                { Endpoints.PlayerNameSet, PlayerNameSet },
                { Endpoints.PlayerMessages, PlayerMessages },
                { Endpoints.SaveGameGet, SaveGameGet },
                { Endpoints.SaveGameSet, SaveGameSet },
                { Endpoints.PlayerRecordingSet, RecordingSet },
                { Endpoints.PlayerRecordingGet, RecordingGet },
                { Endpoints.PlayerRecordingHeaders, RecordingHeaders },
                { Endpoints.RecordingsDifficulty, RecordingsDifficulty },
                { Endpoints.SupportRequestNew, SupportRequestNew },
                { Endpoints.NewsletterNew, NewsletterNew },
                { Endpoints.Events, Events },
                { Endpoints.EventJoin, EventJoin },
                { Endpoints.EventPlayerCohortId, EventPlayerCohortId },
                { Endpoints.EventCohort, EventCohort },
                { Endpoints.EventParticipationDataGet, ParticipationGet },
                { Endpoints.EventParticipationDataSet, ParticipationSet },
            };
        }

        /// <summary>Starts listening (port 0 picks a free one) and returns the base URL, ending in '/'.</summary>
        public string Start(int port = 0)
        {
            if (listener != null)
                return BaseUrl;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = "http://127.0.0.1:" + port + "/";
            var l = new HttpListener();
            l.Prefixes.Add(BaseUrl);
            l.Start();
            listener = l;
            loop = new Thread(() => Listen(l)) { IsBackground = true, Name = "GameServerStub" };
            loop.Start();
            return BaseUrl;
        }

        public void Stop()
        {
            var l = listener;
            if (l == null)
                return;
            listener = null;
            try { l.Stop(); l.Close(); } catch (ObjectDisposedException) { }
            loop?.Join(2000);
            loop = null;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Creates an event players can join; returns its eventUniqueId. Times are unix seconds, 0 = open.</summary>
        public string AddEvent(string name, int cohortSize = 50, long startsAt = 0, long endsAt = 0)
        {
            lock (gate)
            {
                var ev = new ServerState.EventEntry { UniqueId = NewId(), Name = name ?? "", CohortSize = Math.Max(1, cohortSize), StartsAt = startsAt, EndsAt = endsAt };
                state.Events.Add(ev);
                Save();
                return ev.UniqueId;
            }
        }

        /// <summary>Answers one call without HTTP: the JSON text the endpoint would send.</summary>
        public string Answer(string endpoint, P parameters)
        {
            bool known;
            return Answer(endpoint, parameters, out known);
        }

        string Answer(string endpoint, P p, out bool known)
        {
            Func<P, object> handler;
            known = handlers.TryGetValue((endpoint ?? "").Trim('/'), out handler);
            if (!known)
                return Error("unknownEndpoint", "There is no endpoint '" + endpoint + "'.");
            try
            {
                CheckVersion(Opt(p, "version"));
                object reply;
                lock (gate)
                    reply = handler(p);
                return JsonConvert.SerializeObject(reply);
            }
            catch (ApiError e)
            {
                return Error(e.Code, e.Message);
            }
        }

        void Listen(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { return; } // stopped
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            int status = 200;
            string json;
            try
            {
                var p = new Dictionary<string, string>(StringComparer.Ordinal);
                ParseForm(ctx.Request.Url.Query.TrimStart('?'), p);
                string type = ctx.Request.ContentType;
                if (ctx.Request.HasEntityBody && (type == null || type.Contains("x-www-form-urlencoded")))
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        ParseForm(reader.ReadToEnd(), p);
                bool known;
                json = Answer(ctx.Request.Url.AbsolutePath, p, out known);
                if (!known)
                    status = 404;
            }
            catch (Exception e)
            {
                status = 500;
                json = Error("serverError", e.Message);
            }
            try
            {
                byte[] body = Encoding.UTF8.GetBytes(json);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { } // client went away
        }

        static void ParseForm(string text, Dictionary<string, string> p)
        {
            if (string.IsNullOrEmpty(text))
                return;
            foreach (string pair in text.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                int eq = pair.IndexOf('=');
                p[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }

        // ---- players --------------------------------------------------------------------------

        object Ping(P p)
        {
            return new { time = Now() };
        }

        /// <summary>
        /// Keeps a sent uniqueId/playerKey (re-registration after invalidPlayerKey). When the sent
        /// uniqueId already belongs to a player with another key, a fresh identity is issued
        /// instead of handing over that player.
        /// </summary>
        object PlayerNew(P p)
        {
            string id = Opt(p, "uniqueId"), key = Opt(p, "playerKey"), name = Opt(p, "name");
            ServerState.PlayerEntry pl;
            if (id != null && state.Players.TryGetValue(id, out pl))
            {
                if (key == pl.PlayerKey)
                {
                    if (name != null)
                        pl.Name = name;
                    Save();
                    return new { uniqueId = id, playerKey = key, name = pl.Name };
                }
                id = null;
                key = null;
            }
            id = id ?? NewId();
            key = key ?? NewKey();
            pl = new ServerState.PlayerEntry { PlayerKey = key, Name = name ?? "Rider " + id.Substring(0, 4).ToUpperInvariant() };
            state.Players[id] = pl;
            Save();
            return new { uniqueId = id, playerKey = key, name = pl.Name };
        }

        object PlayerNameGet(P p)
        {
            string id = Req(p, "uniqueId");
            var pl = CheckKey(id, Opt(p, "playerKey"));
            return new { uniqueId = id, name = pl.Name };
        }

        object PlayerNameSet(P p)
        {
            string id = Req(p, "uniqueId");
            var pl = CheckKey(id, Req(p, "playerKey"));
            pl.Name = Req(p, "name");
            Save();
            return new { uniqueId = id, name = pl.Name };
        }

        object PlayerMessages(P p)
        {
            string id = Req(p, "uniqueId");
            CheckKey(id, Req(p, "playerKey"));
            return new { uniqueId = id, messages = new string[0] };
        }

        // ---- save games -----------------------------------------------------------------------

        object SaveGameGet(P p)
        {
            string id = Req(p, "uniqueId");
            CheckKey(id, Req(p, "playerKey"));
            ServerState.SaveGameEntry s;
            state.SaveGames.TryGetValue(id, out s);
            return new { uniqueId = id, data = s == null ? "" : s.Data };
        }

        /// <summary>
        /// The client counts its own revisions (SaveGame.Increment, raised on every local save and
        /// download) and sends that number; the server stores it as sent and reports it back, so the
        /// stored number always equals the Increment inside the stored data. A lower number than the
        /// stored one is refused unless ignoreIncrement is "1"/"true"; the same number is accepted, so
        /// uploading twice without a local save in between still works.
        /// </summary>
        object SaveGameSet(P p)
        {
            string id = Req(p, "uniqueId");
            CheckKey(id, Req(p, "playerKey"));
            int increment = ReqInt(p, "increment");
            bool ignore = Flag(Req(p, "ignoreIncrement"));
            string data = ReqBase64(p, "data");
            ServerState.SaveGameEntry s;
            if (state.SaveGames.TryGetValue(id, out s) && !ignore && increment < s.Increment)
                throw new ApiError("savegameIncrementTooLow", "Sent increment " + increment + " is lower than the stored " + s.Increment + ".");
            state.SaveGames[id] = new ServerState.SaveGameEntry { Data = data, Increment = increment };
            Save();
            return new { uniqueId = id, increment };
        }

        // ---- recordings -----------------------------------------------------------------------

        object RecordingSet(P p)
        {
            string id = Req(p, "uniqueId");
            CheckKey(id, Req(p, "playerKey"));
            string label = Req(p, "label"), cohort = Opt(p, "eventCohortUniqueId") ?? "";
            int type = ReqInt(p, "type"), value = ReqInt(p, "value");
            string data = ReqBase64(p, "data");
            if (cohort.Length > 0 && !state.Participations.Any(x => x.PlayerUniqueId == id && x.CohortUniqueId == cohort))
                throw new ApiError("invalidEventCohort", "The player is not in event cohort '" + cohort + "'.");
            var r = FindRecording(id, label, type, cohort);
            if (r == null)
                state.Recordings.Add(r = new ServerState.RecordingEntry { PlayerUniqueId = id, Label = label, Type = type, EventCohortUniqueId = cohort });
            r.Value = value;
            r.Data = data;
            r.Valid = true;
            Save();
            return new { type, label };
        }

        object RecordingGet(P p)
        {
            string id = Req(p, "uniqueId"), label = Req(p, "label"), cohort = Opt(p, "eventCohortUniqueId") ?? "";
            int type = ReqInt(p, "type");
            var r = FindRecording(id, label, type, cohort);
            if (r == null)
                throw new ApiError("recordingNotFound", "No recording '" + label + "' of type " + type + " for this player.");
            return Entry(r, false);
        }

        ServerState.RecordingEntry FindRecording(string id, string label, int type, string cohort)
        {
            return state.Recordings.FirstOrDefault(x => x.PlayerUniqueId == id && x.Label == label && x.Type == type && x.EventCohortUniqueId == cohort);
        }

        /// <summary>All of a player's recordings outside events (or of one cohort when sent), optionally filtered.</summary>
        object RecordingHeaders(P p)
        {
            string id = Req(p, "uniqueId"), label = Opt(p, "label"), cohort = Opt(p, "eventCohortUniqueId") ?? "";
            int? type = OptInt(p, "type");
            var list = state.Recordings.Where(x => x.PlayerUniqueId == id && x.EventCohortUniqueId == cohort
                && (label == null || x.Label == label) && (type == null || x.Type == type.Value));
            return new { recordings = list.Select(Header).ToList() };
        }

        /// <summary>
        /// Recordings of all players for label/type (outside events), nearest first to "value", or
        /// to min + difficulty * (max - min) of the stored values. At most "count" (default 10).
        /// </summary>
        object RecordingsDifficulty(P p)
        {
            string label = Req(p, "label");
            int type = ReqInt(p, "type");
            bool headersOnly = Flag(Req(p, "headersOnly"));
            var pool = state.Recordings.Where(x => x.Label == label && x.Type == type && x.EventCohortUniqueId == "" && x.Valid).ToList();
            double target;
            if (Opt(p, "value") != null)
                target = ReqDouble(p, "value");
            else if (Opt(p, "difficulty") != null)
            {
                double d = Math.Min(1, Math.Max(0, ReqDouble(p, "difficulty")));
                int min = pool.Count == 0 ? 0 : pool.Min(x => x.Value);
                target = pool.Count == 0 ? 0 : min + d * (pool.Max(x => x.Value) - min);
            }
            else
                throw new ApiError("invalidParameters", "Either 'difficulty' or 'value' is required.");
            int count = OptInt(p, "count") ?? 10;
            var list = pool.OrderBy(x => Math.Abs(x.Value - target)).ThenBy(x => x.PlayerUniqueId, StringComparer.Ordinal).Take(count);
            return new { recordings = list.Select(x => Entry(x, headersOnly)).ToList() };
        }

        object Header(ServerState.RecordingEntry r)
        {
            return new
            {
                playerUniqueId = r.PlayerUniqueId,
                playerName = PlayerName(r.PlayerUniqueId),
                recordingLabel = r.Label,
                recordingType = r.Type,
                recordingValue = r.Value,
                recordingValid = r.Valid,
            };
        }

        Dictionary<string, object> Entry(ServerState.RecordingEntry r, bool headersOnly)
        {
            var e = new Dictionary<string, object> { { "header", Header(r) } };
            if (!headersOnly)
                e["recordingBase64"] = r.Data;
            return e;
        }

        // ---- support and newsletter -----------------------------------------------------------

        object SupportRequestNew(P p)
        {
            var s = new ServerState.SupportRequestEntry
            {
                SupportRequestId = NewId(),
                Email = Req(p, "email"),
                Details = Req(p, "details"),
                Device = Req(p, "device"),
                SaveGame = Req(p, "saveGame"),
                GameVersion = Req(p, "gameVersion"),
                OsVersion = Req(p, "osVersion"),
                CreatedAt = Now(),
            };
            state.SupportRequests.Add(s);
            Save();
            return new { supportRequestId = s.SupportRequestId };
        }

        object NewsletterNew(P p)
        {
            string email = Req(p, "email").Trim();
            if (!email.Contains("@"))
                throw new ApiError("invalidEmail", "'" + email + "' is not an email address.");
            var n = state.Newsletter.FirstOrDefault(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
            if (n == null)
                state.Newsletter.Add(n = new ServerState.NewsletterEntry { Email = email, CreatedAt = Now() });
            n.Source = Opt(p, "source") ?? n.Source ?? "";
            Save();
            return new { email = n.Email };
        }

        // ---- events ---------------------------------------------------------------------------

        object Events(P p)
        {
            long now = Now();
            return new
            {
                time = now,
                events = state.Events.Select(e => new
                {
                    eventUniqueId = e.UniqueId,
                    name = e.Name,
                    startsAt = e.StartsAt,
                    endsAt = e.EndsAt,
                    cohortSize = e.CohortSize,
                    active = IsRunning(e, now),
                    players = state.Participations.Count(x => x.EventUniqueId == e.UniqueId),
                }).ToList(),
            };
        }

        /// <summary>Puts the player in the first cohort with room (cohorts fill in order); joining twice keeps the cohort.</summary>
        object EventJoin(P p)
        {
            var ev = FindEvent(Req(p, "eventUniqueId"));
            string id = Req(p, "uniqueId");
            CheckKey(id, Req(p, "playerKey"));
            var part = FindPart(ev.UniqueId, id, false);
            if (part == null)
            {
                long now = Now();
                if (!IsRunning(ev, now))
                    throw new ApiError("eventNotActive", "Event '" + ev.UniqueId + "' is not running.");
                int joined = state.Participations.Count(x => x.EventUniqueId == ev.UniqueId);
                string cohort = ev.UniqueId + "-c" + (joined / ev.CohortSize + 1).ToString("D4", CultureInfo.InvariantCulture);
                state.Participations.Add(part = new ServerState.ParticipationEntry { EventUniqueId = ev.UniqueId, PlayerUniqueId = id, CohortUniqueId = cohort });
                Save();
            }
            return new { eventUniqueId = ev.UniqueId, eventCohortUniqueId = part.CohortUniqueId };
        }

        object EventPlayerCohortId(P p)
        {
            var ev = FindEvent(Req(p, "eventUniqueId"));
            string id = Req(p, "uniqueId");
            CheckKey(id, Req(p, "playerKey"));
            return new { eventUniqueId = ev.UniqueId, eventCohortUniqueId = FindPart(ev.UniqueId, id, true).CohortUniqueId };
        }

        /// <summary>The cohort's players in joining order, each with its participation value.</summary>
        object EventCohort(P p)
        {
            var ev = FindEvent(Req(p, "eventUniqueId"));
            string cohort = Req(p, "eventCohortUniqueId");
            var members = state.Participations.Where(x => x.EventUniqueId == ev.UniqueId && x.CohortUniqueId == cohort).ToList();
            if (members.Count == 0)
                throw new ApiError("invalidEventCohort", "Event '" + ev.UniqueId + "' has no cohort '" + cohort + "'.");
            return new
            {
                eventUniqueId = ev.UniqueId,
                eventCohortUniqueId = cohort,
                players = members.Select(x => new
                {
                    uniqueId = x.PlayerUniqueId,
                    name = PlayerName(x.PlayerUniqueId),
                    value = x.Value,
                    dataType = x.DataType,
                }).ToList(),
            };
        }

        object ParticipationGet(P p)
        {
            var ev = FindEvent(Req(p, "eventUniqueId"));
            return Participation(FindPart(ev.UniqueId, Req(p, "uniqueId"), true));
        }

        object ParticipationSet(P p)
        {
            var ev = FindEvent(Req(p, "eventUniqueId"));
            string id = Req(p, "uniqueId");
            CheckKey(id, Req(p, "playerKey"));
            var part = FindPart(ev.UniqueId, id, true);
            part.Value = ReqInt(p, "value");
            part.DataType = ReqInt(p, "dataType");
            part.Data = Opt(p, "data") ?? "";
            Save();
            return Participation(part);
        }

        static object Participation(ServerState.ParticipationEntry x)
        {
            return new { eventUniqueId = x.EventUniqueId, uniqueId = x.PlayerUniqueId, eventCohortUniqueId = x.CohortUniqueId, value = x.Value, dataType = x.DataType, data = x.Data };
        }

        ServerState.EventEntry FindEvent(string eventUniqueId)
        {
            var ev = state.Events.FirstOrDefault(x => x.UniqueId == eventUniqueId);
            if (ev == null)
                throw new ApiError("invalidEvent", "There is no event '" + eventUniqueId + "'.");
            return ev;
        }

        /// <summary>Whether the event runs at "now" (a start or end of 0 is open).</summary>
        static bool IsRunning(ServerState.EventEntry e, long now)
        {
            return (e.StartsAt == 0 || e.StartsAt <= now) && (e.EndsAt == 0 || now < e.EndsAt);
        }

        ServerState.ParticipationEntry FindPart(string eventUniqueId, string playerUniqueId, bool required)
        {
            var part = state.Participations.FirstOrDefault(x => x.EventUniqueId == eventUniqueId && x.PlayerUniqueId == playerUniqueId);
            if (part == null && required)
                throw new ApiError("eventNotJoined", "The player has not joined event '" + eventUniqueId + "'.");
            return part;
        }

        // ---- helpers --------------------------------------------------------------------------

        /// <summary>The player's name; "" for an unknown player.</summary>
        string PlayerName(string uniqueId)
        {
            ServerState.PlayerEntry pl;
            state.Players.TryGetValue(uniqueId, out pl);
            return pl == null ? "" : pl.Name;
        }

        ServerState.PlayerEntry CheckKey(string uniqueId, string playerKey)
        {
            ServerState.PlayerEntry pl;
            if (!state.Players.TryGetValue(uniqueId, out pl) || (playerKey != null && pl.PlayerKey != playerKey))
                throw new ApiError("invalidPlayerKey", "Unknown player or wrong player key.");
            return pl;
        }

        /// <summary>The major number of "version" (e.g. "1.*" -> 1) must be at least 1.</summary>
        static void CheckVersion(string version)
        {
            if (version == null)
                return;
            int digits = 0;
            while (digits < version.Length && char.IsDigit(version[digits]))
                digits++;
            int major;
            if (digits == 0 || !int.TryParse(version.Substring(0, digits), NumberStyles.None, CultureInfo.InvariantCulture, out major))
                throw new ApiError("invalidParameters", "Unreadable version '" + version + "'.");
            if (major < 1)
                throw new ApiError("oldGameVersion", "Game version " + version + " is too old, please update the game.");
        }

        void Save()
        {
            if (dataDir == null)
                return;
            string file = Path.Combine(dataDir, StateFileName);
            File.WriteAllText(file + ".tmp", JsonConvert.SerializeObject(state, Formatting.Indented));
            File.Move(file + ".tmp", file, true);
        }

        static string Opt(P p, string key)
        {
            string v;
            return p != null && p.TryGetValue(key, out v) && !string.IsNullOrEmpty(v) ? v : null;
        }

        static string Req(P p, string key)
        {
            string v = Opt(p, key);
            if (v == null)
                throw new ApiError("invalidParameters", "Parameter '" + key + "' is missing.");
            return v;
        }

        static int? OptInt(P p, string key)
        {
            return Opt(p, key) == null ? (int?)null : ReqInt(p, key);
        }

        static int ReqInt(P p, string key)
        {
            int i;
            if (!int.TryParse(Req(p, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                throw new ApiError("invalidParameters", "Parameter '" + key + "' is not a whole number.");
            return i;
        }

        static double ReqDouble(P p, string key)
        {
            double d;
            if (!double.TryParse(Req(p, key).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new ApiError("invalidParameters", "Parameter '" + key + "' is not a number.");
            return d;
        }

        static string ReqBase64(P p, string key)
        {
            string v = Req(p, key);
            if (!Convert.TryFromBase64String(v, new byte[v.Length], out _))
                throw new ApiError("invalidParameters", "Parameter '" + key + "' is not Base64.");
            return v;
        }

        /// <summary>"1" and "true" (any case) are true; everything else is false.</summary>
        static bool Flag(string v)
        {
            return v == "1" || string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
        }

        static string Error(string code, string message)
        {
            return JsonConvert.SerializeObject(new { error = code, errorMessage = message });
        }

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        static string NewId()
        {
            return Guid.NewGuid().ToString();
        }

        static string NewKey()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        sealed class ApiError : Exception
        {
            public readonly string Code;

            public ApiError(string code, string message) : base(message)
            {
                Code = code;
            }
        }
    }
}
