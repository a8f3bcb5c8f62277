// Stand-in for UnityEngine.RenderSettings: the scene's lighting values kept as state (no rendering).
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }
}
