using System;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A recorded purchase with its unix timestamp.
    /// </summary>
    [Serializable]
    public class InAppPurchaseWithDate
    {
        public InAppPurchase InAppPurchase;
        public int Timestamp;

        public InAppPurchaseWithDate(InAppPurchase inAppPurchase, int timestamp)
        {
            this.InAppPurchase = inAppPurchase;
            this.Timestamp = timestamp;
        }
    }
}
