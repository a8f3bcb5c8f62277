using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Zenvelin.Helpers
{
    public static class UtilsUniversalRenderPipelineAsset
    {
        /// <summary>
        /// The URP asset of the current quality level, or null.
        /// </summary>
        static UniversalRenderPipelineAsset Current
        {
            get { return QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) as UniversalRenderPipelineAsset; }
        }

        /// <summary>
        /// Main light shadows of the current quality level's URP asset. URP keeps the setter of
        /// supportsMainLightShadows read-only, so its backing field is set through reflection.
        /// </summary>
        public static bool CurrentMainLightCastShadows
        {
            get
            {
                var asset = Current;
                return asset != null && asset.supportsMainLightShadows;
            }
            set
            {
                var asset = Current;
                if (asset != null)
                {
                    typeof(UniversalRenderPipelineAsset).GetField("m_MainLightShadowsSupported", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(asset, value);
                }
            }
        }
    }
}
