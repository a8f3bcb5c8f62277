// Stand-in for UnityEngine.Experimental.Rendering.Universal (URP's 2D lights): plain state.
namespace UnityEngine.Experimental.Rendering.Universal
{
    public sealed class Light2D : Behaviour
    {
        public enum LightType { Parametric = 0, Freeform = 1, Sprite = 2, Point = 3, Global = 4 }
        [field: SerializeField] public LightType lightType { get; set; } = LightType.Point;
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public float intensity { get; set; } = 1f;
        [field: SerializeField] public float pointLightInnerRadius { get; set; }
        [field: SerializeField] public float pointLightOuterRadius { get; set; } = 1f;
    }
}
