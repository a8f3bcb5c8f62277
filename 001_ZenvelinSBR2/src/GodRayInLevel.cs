/*
 * Hides the mesh below a set quality level. With QualityLimit 2, levels 0 and 1 hide it and 2 to 4
 * show it.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
    [RequireComponent(typeof(MeshRenderer))]
    public class GodRayInLevel : MonoBehaviour, IQualityChanger
    {
        [Range(0, 4)]
        [Tooltip("The gody ray will be shown if quality is at this level or above.")]
        public int QualityLimit = 2;

        private MeshRenderer meshRenderer;

        protected MeshRenderer Renderer
        {
            get
            {
                if (meshRenderer == null)
                    meshRenderer = GetComponent<MeshRenderer>();
                return meshRenderer;
            }
        }

        public void ChangeQualityLevel(int newQualityLevel)
        {
            Renderer.enabled = newQualityLevel >= QualityLimit;
        }
    }
}
