using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Asset that hands the bike its tuning values (Bike reads ConfigProvider.Config.*). Item
    /// upgrades are applied into Config by whoever spawns the bike.
    /// </summary>
    [CreateAssetMenu(fileName = "ConfigProvider", menuName = "ScriptableObjects/ConfigProvider", order = 2)]
    public class ConfigProvider : ScriptableObject
    {
        public BikeConfig Config = new BikeConfig();
    }
}
