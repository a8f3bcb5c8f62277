// Stand-in for the ad network's plugin: it shows nothing; every ad is available, and a rewarded
// video counts as watched to the end at once. Compiled into the game (ZenvelinSBR2.csproj).
namespace Zenvelin.SBR2.Ads
{
    public class AdNetworkHelper : IVideoAdHelper, IBannerAdHelper
    {
        public void ShowVideo()
        {
        }

        public void ShowRewardedVideo(Resource rewardType, int rewardAmount, int adId)
        {
            AdMediator.Instance.ReportRewardedAdFinished(rewardType, rewardAmount, adId);
        }

        public bool IsNormalAdAvailable()
        {
            return true;
        }

        public bool IsRewardedAdAvailable()
        {
            return true;
        }

        public void BannerShow()
        {
        }

        public void BannerHide()
        {
        }
    }
}
