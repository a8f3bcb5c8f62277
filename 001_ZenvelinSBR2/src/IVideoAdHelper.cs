/*
 * Contract to show normal or rewarded videos and check whether each kind is available.
 */
namespace Zenvelin.SBR2
{
    public interface IVideoAdHelper
    {
        void ShowVideo();
        void ShowRewardedVideo(Resource rewardType, int rewardAmount, int adId);

        bool IsNormalAdAvailable();
        bool IsRewardedAdAvailable();
    }
}
