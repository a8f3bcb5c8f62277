/*
 * Five foliage kinds with implicit values zero to four, Tree first.
 */
namespace Zenvelin.SBR2
{
    public enum FoliageType
    {
        Tree,
        Rock,
        Grass,
        Bush,
        Stuff
    }
}
