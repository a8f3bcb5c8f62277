// Stand-in for UnityEngine.Light: plain state (nothing is lit).
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public float intensity { get; set; } = 1f;
        [field: SerializeField] public float range { get; set; } = 10f;
    }
}
