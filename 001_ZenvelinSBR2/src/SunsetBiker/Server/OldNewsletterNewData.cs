using Zenvelin.SBR2.server;

namespace SunsetBiker.Server
{
    /// <summary>
    /// Legacy name of NewsletterNewData.
    /// </summary>
    public class OldNewsletterNewData : NewsletterNewData
    {
    }
}
