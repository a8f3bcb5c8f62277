/*
 * Assigns a quality-dependent material to a list of MeshRenderers. Awake applies Unity's current
 * quality level, and ChangeQualityLevel reapplies it on later changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.SBR2
{
    [System.Serializable]
    public class QualityMaterialUpdater : MonoBehaviour, IQualityChanger
    {
        [Header("Quality Materials")]
        public int QualityLevel = 2;
        public QualityMaterial QualityMaterial;

        /// <summary>
        /// Resolves the material for the stored QualityLevel, with the same fallbacks as
        /// QualityMaterial.
        /// </summary>
        public Material Material => this.QualityMaterial.GetMaterial(QualityLevel);

        [Header("Mesh Renderers")]
        public bool UpdateMeshRenderers = true;
        public List<MeshRenderer> MeshRenderers = new List<MeshRenderer>();

        void Awake()
        {
            QualityLevel = UnityEngine.QualitySettings.GetQualityLevel();
            ChangeQualityLevel(QualityLevel);
        }

        public void ChangeQualityLevel(int newQualityLevel)
        {
            QualityLevel = newQualityLevel;

            if (UpdateMeshRenderers && MeshRenderers != null && MeshRenderers.Count > 0)
            {
                foreach (var meshRenderer in MeshRenderers)
                {
                    // Sets sharedMaterial, so no per-renderer material copy is made. A null result
                    // from GetMaterial is assigned as is.
                    meshRenderer.sharedMaterial = this.QualityMaterial.GetMaterial(QualityLevel);
                }
            }
        }
    }
}
