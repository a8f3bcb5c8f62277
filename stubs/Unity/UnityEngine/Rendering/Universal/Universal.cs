// Stand-in for the Universal Render Pipeline (UnityEngine.Rendering.Universal): the pipeline
// asset and the camera's extra data as plain state; nothing is rendered.
namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        // Named as in URP: code that toggles main-light shadows sets this field by reflection.
        [SerializeField] bool m_MainLightShadowsSupported = true;
        public bool supportsMainLightShadows => m_MainLightShadowsSupported;
        [field: SerializeField] public float renderScale { get; set; } = 1f;
    }

    public sealed class UniversalAdditionalCameraData : MonoBehaviour
    {
        [field: SerializeField] public bool renderPostProcessing { get; set; }
    }
}
