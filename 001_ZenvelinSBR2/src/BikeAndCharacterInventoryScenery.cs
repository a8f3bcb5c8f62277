using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The bike and rider shown rolling through the inventory scenery; the menu matches its
    /// mechanics to the equipped items through BikeBase.
    /// </summary>
    public class BikeAndCharacterInventoryScenery : MonoBehaviour
    {
        public BikeBase BikeBase;

        protected void Awake()
        {
            if (BikeBase == null)
                BikeBase = GetComponentInChildren<BikeBase>(true);
        }
    }
}
