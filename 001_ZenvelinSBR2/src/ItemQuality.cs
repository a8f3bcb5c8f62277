/*
 * Four item quality tiers, from Common at zero to Legendary at three.
 */
namespace Zenvelin.SBR2
{
    public enum ItemQuality
    {
        Common,
        Rare,
        Epic,
        Legendary
    }
}
