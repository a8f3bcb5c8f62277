// Stand-in for UnityEngine.Rendering.RenderPipelineAsset: the base of a render pipeline asset
// (URP's derives from it); QualitySettings hands one out per level.
namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject { }
}
