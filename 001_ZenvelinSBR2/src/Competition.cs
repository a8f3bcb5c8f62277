using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Zenvelin.SBR2.server;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The events (competitions) the server runs, and the cohort the player is in for each one
    /// the player joined.
    /// </summary>
    public class Competition
    {
        protected UserAnchorProvider userAnchorProvider;

        public EventData[] Events = new EventData[0];
        /// <summary>
        /// eventUniqueId to eventCohortUniqueId, for the running events the player joined.
        /// </summary>
        public Dictionary<string, string> CohortIds = new Dictionary<string, string>();
        public bool Initialized;

        public Competition(UserAnchorProvider userAnchorProvider)
        {
            this.userAnchorProvider = userAnchorProvider;
        }

        /// <summary>
        /// Loads the events, then the player's cohort in each running one. Failures leave the
        /// lists empty (logged), they don't stop the start.
        /// </summary>
        public async Task Init(CancellationToken ct)
        {
            Initialized = false;
            CohortIds.Clear();
            var request = ServerAPI.Instance.Events();
            await request.WaitUntilFinishedOrCancelled(ct);
            if (!request.IsSuccess())
            {
                Debug.LogWarning("Competition: loading the events failed: " + request.GetError() + ", " + request.GetErrorMessage());
                return;
            }
            Events = request.GetData<EventsData>().events ?? new EventData[0];

            var anchor = userAnchorProvider == null ? null : userAnchorProvider.UserAnchor;
            if (anchor != null && anchor.IsValid())
            {
                foreach (var ev in Events)
                {
                    if (!ev.active)
                        continue;
                    var cohortRequest = ServerAPI.Instance.EventPlayerCohortId(ev.eventUniqueId, anchor.UniqueId, anchor.PlayerKey);
                    await cohortRequest.WaitUntilFinishedOrCancelled(ct);
                    if (ct.IsCancellationRequested)
                        return;
                    // Not having joined is an error reply too; the event then has no cohort here.
                    if (cohortRequest.IsSuccess())
                        CohortIds[ev.eventUniqueId] = cohortRequest.GetData<EventCohortIdData>().eventCohortUniqueId;
                }
            }
            Initialized = true;
        }
    }
}
