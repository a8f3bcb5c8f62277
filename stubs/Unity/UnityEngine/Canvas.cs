// Stand-in for UnityEngine.Canvas and CanvasGroup: state only (no UI rendering).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
        public Canvas rootCanvas { get { Canvas root = this; foreach (var c in GetComponentsInParent<Canvas>(true)) root = c; return root; } }
        /// <summary>
        /// Empty in this stub, whereas Unity forces every canvas to update its layout and geometry
        /// at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
