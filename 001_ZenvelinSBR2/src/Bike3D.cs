/*
 * Tints every listed bike mesh with one colour through a shared property block.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The bike's meshes; UpdateColor sets their _BaseColor (URP) through a property block.
    /// </summary>
    public class Bike3D : MonoBehaviour
    {
        /// <summary>
        /// Left empty, Awake fills it from the child MeshRenderers, inactive ones included.
        /// </summary>
        public Renderer[] Renderers = new Renderer[0];

        protected MaterialPropertyBlock propertyBlock;

        protected void Awake()
        {
            if (Renderers == null || Renderers.Length == 0)
                Renderers = GetComponentsInChildren<MeshRenderer>(true);
        }

        public void UpdateColor(Color color)
        {
            // The block is created once and reused for every renderer and every later call.
            if (propertyBlock == null)
                propertyBlock = new MaterialPropertyBlock();
            foreach (var r in Renderers)
            {
                // Destroyed or unassigned entries are skipped.
                if (r == null)
                    continue;
                UtilsGame.SetMeshColorViaPropertyBlock(r, propertyBlock, 0, color);
            }
        }
    }
}
