// Stand-in for UnityEngine.Cursor: the pointer's visibility kept as state.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
