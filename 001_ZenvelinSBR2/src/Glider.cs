/*
 * Builds the bike's glider canopy and drives its visuals. Spawn makes an inactive object and
 * starts load on the runner; after one frame, load instantiates the prefab from Resources and
 * caches its animator, trail renderers and renderers. Flight, trail, colour and pause calls act
 * only on those cached parts, so before loading they change stored state and nothing visible. The
 * loader then applies the stored colour and switches trails off.
 */
using System.Collections;
using Zenvelin.Helpers;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The glider canopy on the bike. Spawn returns the (inactive) instance at once and loads the
    /// model in a coroutine on the runner, since the inactive glider cannot run one; IsLoaded turns
    /// true when the model is in. The lift itself is Bike's; this shows the canopy, its trails and
    /// its tint.
    /// </summary>
    public class Glider : MonoBehaviour
    {
        public const string PrefabPath = "Prefabs/Glider";

        public Color DefaultColor = Color.white;

        protected bool isLoaded = false;
        protected bool autoEnable;
        protected GameObject model;
        protected Animator animator;
        protected TrailRenderer[] trails = new TrailRenderer[0];
        protected Renderer[] renderers = new Renderer[0];
        protected MaterialPropertyBlock propertyBlock;
        protected bool isFlying = false;
        protected bool trailsOn = false;
        protected Color color;

        public bool IsLoaded => isLoaded;

        /// <summary>
        /// autoEnable: the model is shown as soon as it has loaded; otherwise it stays hidden until
        /// StartFlying.
        /// </summary>
        public static Glider Spawn(Transform parent, MonoBehaviour runner, bool autoEnable)
        {
            var obj = new GameObject("Glider");
            obj.SetActive(false);
            // Passing false keeps the glider's local pose relative to the parent rather than its
            // world pose.
            obj.transform.SetParent(parent, false);
            var glider = obj.AddComponent<Glider>();
            glider.autoEnable = autoEnable;
            glider.color = glider.DefaultColor;
            // The coroutine belongs to the runner, so it stops if the runner is disabled or
            // destroyed, and IsLoaded then stays false.
            runner.StartCoroutine(glider.load());
            return glider;
        }

        public static void Despawn(Glider glider)
        {
            if (glider != null)
                Destroy(glider.gameObject);
        }

        protected IEnumerator load()
        {
            yield return null;
            // Unity's overloaded equality makes this true when a Despawn during the waited frame
            // has destroyed the glider.
            if (this == null)
                yield break;

            var prefab = Resources.Load<GameObject>(PrefabPath);
            // If the prefab is missing, IsLoaded still turns true with empty arrays, so later
            // calls change nothing visible.
            if (prefab != null)
            {
                model = Instantiate(prefab, transform);
                model.transform.localPosition = Vector3.zero;
                model.transform.localRotation = Quaternion.identity;
                model.SetActive(autoEnable);
                // Inactive children are included because the model is inactive when autoEnable is
                // false.
                animator = model.GetComponentInChildren<Animator>(true);
                trails = model.GetComponentsInChildren<TrailRenderer>(true);
                renderers = model.GetComponentsInChildren<Renderer>(true);
            }
            isLoaded = true;
            // A colour set before loading only reached the then-empty renderer array, so it is
            // applied here.
            applyColor();
            StopTrails();
        }

        public void StartFlying()
        {
            isFlying = true;
            // Shows a model that autoEnable kept hidden.
            if (model != null && !model.activeSelf)
                model.SetActive(true);
            if (animator != null)
                animator.SetBool("IsFlying", true);
        }

        public void StopFlying()
        {
            isFlying = false;
            if (animator != null)
                animator.SetBool("IsFlying", false);
        }

        public void StartTrails()
        {
            trailsOn = true;
            foreach (var t in trails)
                t.emitting = true;
        }

        public void StopTrails()
        {
            trailsOn = false;
            foreach (var t in trails)
                t.emitting = false;
        }

        public void SetColor(Color color)
        {
            this.color = color;
            applyColor();
        }

        public void ResetColor()
        {
            SetColor(DefaultColor);
        }

        protected void applyColor()
        {
            if (propertyBlock == null)
                propertyBlock = new MaterialPropertyBlock();
            foreach (var r in renderers)
            {
                // The renderer list also holds the trail renderers, so they are skipped and only
                // meshes are tinted, through material index 0.
                if (r is TrailRenderer)
                    continue;
                UtilsGame.SetMeshColorViaPropertyBlock(r, propertyBlock, 0, color);
            }
        }

        public void SetPaused(bool paused)
        {
            // A speed of 0 freezes the canopy animation in place, and 1 resumes it.
            if (animator != null)
                animator.speed = paused ? 0f : 1f;
        }
    }
}
