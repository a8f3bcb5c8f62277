/*
 * Race kinds with explicit values, plus a delegate carrying the race type, configs and map item.
 */
namespace Zenvelin.SBR2
{
    public delegate void OnLevelStartRequested(RaceType raceType, LevelConfig levelconfig, ChallengeConfig challengeConfig, Item itemWithMap);

    public enum RaceType
    {
        Race = 0,
        Explore = 1,
        Challenge = 2
    }
}
