namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// An event and its rewards by rank: RankRewards[i] goes to ranks up to RankLimits[i];
        /// ranks past the last limit get nothing.
        /// </summary>
        public class EventConfig
        {
            public readonly EventType Type;
            public readonly EventTimingType Timing;
            public readonly int[] RankLimits;
            public readonly ResourceBundle[] RankRewards;

            public EventConfig(EventType type, EventTimingType timing, int[] rankLimits, ResourceBundle[] rankRewards)
            {
                Type = type;
                Timing = timing;
                RankLimits = rankLimits;
                RankRewards = rankRewards;
            }

            public RewardBundle GetReward(int rank)
            {
                for (int i = 0; i < RankLimits.Length; i++)
                {
                    if (rank >= 1 && rank <= RankLimits[i])
                        return new RewardBundle(null, null, RankRewards[i].Copy(), 0);
                }
                return new RewardBundle(null, null, null, 0);
            }
        }
    }
}
