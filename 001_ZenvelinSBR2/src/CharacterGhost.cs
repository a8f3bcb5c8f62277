/*
 * Tints and fades a ghost rider's meshes and sprites from two stored inputs, a colour and a 0–1
 * visibility, and shows or hides a highlight marker. Awake prepares one MaterialPropertyBlock per
 * renderer and records each sprite's starting colour. SetVisibility and OnColorVolumeColorChanged
 * then store their input and call updateColors, which passes every material slot and sprite to
 * BikeGhost's static helpers. Calls made before Awake store the value but draw nothing.
 */
using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The ghost rider: darkens with the ghost's visibility like BikeGhost, takes the bike's tint,
    /// and shows a marker while it is the highlighted ghost.
    /// </summary>
    public class CharacterGhost : MonoBehaviour
    {
        public CameramanConfig CameramanConfig;
        /// <summary>
        /// Left empty, Awake fills it with every child MeshRenderer, inactive ones included.
        /// </summary>
        public Renderer[] Renderers = new Renderer[0];
        public SpriteRenderer[] Sprites = new SpriteRenderer[0];
        public GameObject HighlightMarker;
        public Color DefaultColor = Color.white;

        protected Color color;
        protected float visibility = 1f;
        protected bool isHighlighted;
        /// <summary>
        /// Parallel to Renderers: block i belongs to Renderers[i].
        /// </summary>
        protected MaterialPropertyBlock[] propertyBlocks;
        protected Color[] spriteColors;

        public bool IsHighlighted => isHighlighted;

        protected void Awake()
        {
            color = DefaultColor;
            if (Renderers == null || Renderers.Length == 0)
                Renderers = GetComponentsInChildren<MeshRenderer>(true);
            propertyBlocks = new MaterialPropertyBlock[Renderers.Length];
            for (int i = 0; i < propertyBlocks.Length; i++)
                propertyBlocks[i] = new MaterialPropertyBlock();
            // Sprites darken from their own colour each time, so that colour is kept here.
            spriteColors = new Color[Sprites.Length];
            for (int i = 0; i < Sprites.Length; i++)
                spriteColors[i] = Sprites[i].color;
            if (HighlightMarker != null)
                HighlightMarker.SetActive(isHighlighted);
        }

        public void SetVisibility(float visibility)
        {
            // Out-of-range input is clamped, so 1.4 becomes 1 and -0.3 becomes 0.
            this.visibility = Mathf.Clamp01(visibility);
            updateColors();
        }

        public void SetIsHighlighted(bool highlighted)
        {
            isHighlighted = highlighted;
            if (HighlightMarker != null)
                HighlightMarker.SetActive(highlighted);
        }

        public void OnColorVolumeColorChanged(Color oldColor, Color newColor, float transitionProgress, bool isInyAnyVolume)
        {
            // Only the target colour is kept; the old colour, the progress and the volume flag are
            // ignored.
            color = newColor;
            updateColors();
        }

        protected void updateColors()
        {
            if (propertyBlocks == null)
                return;
            for (int i = 0; i < Renderers.Length; i++)
            {
                if (Renderers[i] == null)
                    continue;
                // Max(1, …) still sends slot 0 for a renderer that has no shared materials.
                for (int m = 0; m < Mathf.Max(1, Renderers[i].sharedMaterials.Length); m++)
                    BikeGhost.SetGhostMaterialVisibility(Renderers[i], propertyBlocks[i], m, color, visibility);
            }
            for (int i = 0; i < Sprites.Length; i++)
            {
                Sprites[i].color = spriteColors[i];
                BikeGhost.SetSpriteVisibility(Sprites[i], visibility);
            }
        }
    }
}
