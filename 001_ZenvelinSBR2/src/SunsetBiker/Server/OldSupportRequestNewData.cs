using Zenvelin.SBR2.server;

namespace SunsetBiker.Server
{
    /// <summary>
    /// Legacy name of SupportRequestNewData.
    /// </summary>
    public class OldSupportRequestNewData : SupportRequestNewData
    {
    }
}
