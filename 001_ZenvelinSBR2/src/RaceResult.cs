namespace Zenvelin.SBR2
{
    /// <summary>
    /// The outcome of a race, as the game reports it to Main, the menu and the rewards.
    /// </summary>
    public class RaceResult
    {
        public LevelConfig LevelConfig;
        public bool Success;
        public bool FirstRaceSuccess;
        public int Rank;
        public ChallengeConfig CompletedNewChallenge;
        public bool DidUnlockNewLevel;
        public bool DidUnlockNewRegion;
        public bool DidUnlockNewDifficulty;
        public int UnlockedRegion;
        public int UnlockedDiffculty;
    }
}
