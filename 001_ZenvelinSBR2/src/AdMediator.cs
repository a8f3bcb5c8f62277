using System;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The game's one entry to ads: uses the ad helper built into the game, shows rewarded videos
    /// through it and raises the helper's results as events on the main thread.
    /// </summary>
    public class AdMediator
    {
        protected static AdMediator instance;
        public static AdMediator Instance
        {
            get { return instance ?? (instance = new AdMediator()); }
        }

        public event Action<string> OnError;
        public event Action<Resource, int, int> OnRewardedAdCanceled;
        public event Action<Resource, int, int> OnRewardedAdFinishedSuccessfully;

        protected IVideoAdHelper videoAdHelper;
        protected SynchronizationContext mainThread;
        protected int lastAdId;

        /// <summary>
        /// Takes the ad helper compiled into this build (the ad network's plugin); without one
        /// no rewarded ad is ever available.
        /// </summary>
        public void Init()
        {
            mainThread = SynchronizationContext.Current;
            if (videoAdHelper != null)
                return;
            var type = typeof(AdMediator).Assembly.GetTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract
                && typeof(IVideoAdHelper).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
            if (type == null)
            {
                Debug.LogWarning("AdMediator: no ad helper in this build.");
                return;
            }
            videoAdHelper = (IVideoAdHelper)Activator.CreateInstance(type);
        }

        public bool IsRewardedAdAvailable()
        {
            return videoAdHelper != null && videoAdHelper.IsRewardedAdAvailable();
        }

        /// <summary>
        /// The outcome arrives later through one of the events.
        /// </summary>
        public void ShowRewardedVideo(Resource rewardType, int rewardAmount)
        {
            int adId = ++lastAdId;
            if (IsRewardedAdAvailable())
                videoAdHelper.ShowRewardedVideo(rewardType, rewardAmount, adId);
            else
                ReportError("No rewarded ad available.");
        }

        // Called by the ad helper, from any thread.
        public void ReportError(string error)
        {
            post(() => OnError?.Invoke(error));
        }

        public void ReportRewardedAdCanceled(Resource rewardType, int rewardAmount, int adId)
        {
            post(() => OnRewardedAdCanceled?.Invoke(rewardType, rewardAmount, adId));
        }

        public void ReportRewardedAdFinished(Resource rewardType, int rewardAmount, int adId)
        {
            post(() => OnRewardedAdFinishedSuccessfully?.Invoke(rewardType, rewardAmount, adId));
        }

        /// <summary>Runs on the main thread's next turn, never inside the call that showed the ad.</summary>
        protected void post(Action action)
        {
            if (mainThread != null)
                mainThread.Post(_ => action(), null);
            else
                action();
        }
    }
}
