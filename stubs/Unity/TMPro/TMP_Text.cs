// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshProUGUI) and font asset: they
// keep the text and its settings; nothing is laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public Vector4 margin { get; set; }
        public bool richText { get; set; } = true;
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    // A font asset is art: a blank placeholder carrying its name.
    public class TMP_FontAsset : ScriptableObject { }
}
