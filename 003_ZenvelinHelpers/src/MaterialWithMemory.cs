using System;
using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// A material whose property values can be memorized and restored later, e.g. for a shared
    /// material asset that is animated at runtime.
    /// </summary>
    [Serializable]
    public class MaterialWithMemory
    {
        public Material Material;
        protected Material memory;

        public void Memorize()
        {
            if (Material != null)
                memory = new Material(Material);
        }

        /// <summary>
        /// Puts the memorized values back; does nothing before Memorize.
        /// </summary>
        public void Restore()
        {
            if (Material != null && memory != null)
                Material.CopyPropertiesFromMaterial(memory);
        }
    }
}
