/*
 * Seven biome kinds with implicit values zero to six, Forest first.
 */
namespace Zenvelin.SBR2
{
    public enum BiomeType
    {
        Forest,
        Spring, 
        Fall,
        Winter,
        Cloud,
        Beach,
        Storm
    }
}
