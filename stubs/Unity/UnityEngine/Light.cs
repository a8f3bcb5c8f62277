// Stand-in for UnityEngine.Light: plain state (nothing is lit).
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public sealed class Light : Behaviour
    {
        [field: SerializeField] public LightType type { get; set; } = LightType.Point;
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public float intensity { get; set; } = 1f;
        [field: SerializeField] public float range { get; set; } = 10f;
        [field: SerializeField] public float spotAngle { get; set; } = 30f;
        [field: SerializeField] public LightShadows shadows { get; set; }
        [field: SerializeField] public float shadowStrength { get; set; } = 1f;
        [field: SerializeField] public int cullingMask { get; set; } = -1;
    }
}
