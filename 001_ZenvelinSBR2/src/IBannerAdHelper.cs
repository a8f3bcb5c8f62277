/*
 * Contract with one call to show a banner and one to hide it.
 */
namespace Zenvelin.SBR2
{
    public interface IBannerAdHelper
    {
        void BannerShow();
        void BannerHide();
    }
}
