/*
 * A level's unlocked and finished flags and the set of its completed challenges. Each method
 * treats a null list as empty, and adding creates the list.
 */
using System;
using System.Collections.Generic;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Saved progress of one level.
    /// </summary>
    [Serializable]
    public class LevelData
    {
        public int Difficulty;
        public int Region;
        public int Level;
        public bool Unlocked;
        public bool Finished;
        public List<ChallengeType> CompletedChallenges;

        public LevelData(int difficulty, int region, int level, bool unlocked, bool finished, List<ChallengeType> completedChallenges)
        {
            this.Difficulty = difficulty;
            this.Region = region;
            this.Level = level;
            this.Unlocked = unlocked;
            this.Finished = finished;
            // A non-null list is stored as the same instance, so the caller's reference sees later
            // changes.
            this.CompletedChallenges = completedChallenges == null ? new List<ChallengeType>() : completedChallenges;
        }

        public void AddCompletedChallenge(ChallengeType challengeType)
        {
            if (CompletedChallenges == null)
                CompletedChallenges = new List<ChallengeType>();
            // Each challenge is stored once, so NumOfCompletedChallenges counts distinct
            // challenges added here.
            if (!CompletedChallenges.Contains(challengeType))
                CompletedChallenges.Add(challengeType);
        }

        public bool HasCompletetedChallenge(ChallengeType challengeType)
        {
            return CompletedChallenges != null && CompletedChallenges.Contains(challengeType);
        }

        public int NumOfCompletedChallenges()
        {
            return CompletedChallenges == null ? 0 : CompletedChallenges.Count;
        }

        public bool HasCompletetedAllChallenges()
        {
            var challenges = Config.GetChallenges(Difficulty, Region, Level);
            // Checks this level's challenges from Config; on a level with no challenges TrueForAll
            // returns true.
            return challenges.TrueForAll(c => HasCompletetedChallenge(c.ChallengeType));
        }

        public override string ToString()
        {
            return "LevelData(" + Difficulty + "-" + Region + "-" + Level + ", unlocked: " + Unlocked + ", finished: " + Finished + ")";
        }
    }
}
