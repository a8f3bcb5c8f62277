// Stand-in for the Universal Render Pipeline (UnityEngine.Rendering.Universal): the pipeline
// asset and the camera's extra data as plain state; nothing is rendered.
namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None = 0, FastApproximateAntialiasing = 1, SubpixelMorphologicalAntiAliasing = 2 }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        // Named as in URP: code that toggles main-light shadows sets this field by reflection.
        [SerializeField] bool m_MainLightShadowsSupported = true;
        public bool supportsMainLightShadows => m_MainLightShadowsSupported;
        [field: SerializeField] public float renderScale { get; set; } = 1f;
        [field: SerializeField] public float shadowDistance { get; set; } = 50f;
        [field: SerializeField] public int msaaSampleCount { get; set; } = 1;
        [field: SerializeField] public bool supportsHDR { get; set; } = true;
    }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        [field: SerializeField] public bool renderPostProcessing { get; set; }
        [field: SerializeField] public AntialiasingMode antialiasing { get; set; }
        [field: SerializeField] public bool renderShadows { get; set; } = true;
    }
}
