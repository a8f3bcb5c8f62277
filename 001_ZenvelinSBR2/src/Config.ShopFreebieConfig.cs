namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// A free shop offer: its slot, what it gives, the wait between two and its weight among
        /// the offers of that slot.
        /// </summary>
        public class ShopFreebieConfig
        {
            public readonly ShopFreebieSlot ShopFreebieSlot;
            public readonly ResourceAmount Reward;
            public readonly int DelayInSec;
            public readonly float LikelyHoodRatio;

            public ShopFreebieConfig(ShopFreebieSlot shopFreebieSlot, ResourceAmount reward, int delayInSec, float likelyHoodRatio)
            {
                ShopFreebieSlot = shopFreebieSlot;
                Reward = reward;
                DelayInSec = delayInSec;
                LikelyHoodRatio = likelyHoodRatio;
            }
        }
    }
}
