namespace Zenvelin.SBR2
{
    public static partial class Config
    {
        /// <summary>
        /// The shop's free offer slots.
        /// </summary>
        public enum ShopFreebieSlot
        {
            DailyFreebie1 = 0
        }
    }
}
