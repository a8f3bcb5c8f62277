/*
 * Holds the treasure item spawned at this point. IsActive reports whether one exists and is
 * active, and ResetEverything destroys it and clears the reference.
 */
using System;
using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class TreasureSpawnPointInLevel : MonoBehaviour
    {
        [NonSerialized]
        public TreasureItemInLevel TreasureItem;

        public bool IsActive
        {
            get { return TreasureItem != null && TreasureItem.gameObject.activeSelf; }
        }

        public void ResetEverything()
        {
            if (TreasureItem != null)
            {
                Destroy(TreasureItem.gameObject);
                TreasureItem = null;
            }
        }
    }
}
