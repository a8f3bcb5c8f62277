// Stand-in for DOTween Pro (Demigiant): DOTweenAnimation, the inspector-set tween component. In
// Awake it builds its tween from its serialized settings on the object it sits on (or targetGO):
// move, rotate and scale the transform (anchored position for a RectTransform move), fade a
// CanvasGroup or Graphic, colour a Graphic, fill an Image. Other animation types build no tween.
// `tween` stays null until built and is cleared when the tween is killed.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Builds its tween from the serialized settings in Awake and keeps it in tween until OnKill
    /// clears it. Of DOTween Pro's control methods only DORestart, DORewind and DOKill exist in
    /// this stub. There is no DOPlay, DOPause or DOComplete, and no UnityEvent callbacks are wired,
    /// whereas DOTween Pro has all of these.
    /// </summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        public enum AnimationType
        {
            None,
            Move, LocalMove,
            Rotate, LocalRotate,
            Scale,
            Color, Fade,
            Text,
            PunchPosition, PunchRotation, PunchScale,
            ShakePosition, ShakeRotation, ShakeScale,
            CameraAspect, CameraBackgroundColor, CameraFieldOfView, CameraOrthoSize, CameraPixelRect, CameraRect,
            UIWidthHeight,
            FillAmount
        }

        public UpdateType updateType;
        public bool isIndependentUpdate;
        public AnimationType animationType;
        public bool targetIsSelf = true;
        public GameObject targetGO;
        public Component target;
        public float delay;
        public float duration = 1f;
        public Ease easeType = Ease.OutQuad;
        public LoopType loopType = LoopType.Restart;
        public int loops = 1;
        public string id = "";
        public bool isRelative;
        public bool isFrom;
        public bool autoKill = true;
        public bool autoPlay = true;
        public bool isActive = true;
        public float endValueFloat;
        public Vector3 endValueV3;
        public Color endValueColor = new Color(1f, 1f, 1f, 1f);
        // Move: snapping; Scale: uniform scale by endValueFloat.
        public bool optionalBool0;
        public RotateMode optionalRotationMode = RotateMode.Fast;

        [NonSerialized]
        public Tween tween;

        void Awake()
        {
            if (!isActive) return;
            CreateTween(false, autoPlay);
        }

        void OnDestroy()
        {
            if (tween != null && tween.IsActive()) tween.Kill();
            tween = null;
        }

        public void CreateTween(bool regenerateIfExists = false, bool andPlay = true)
        {
            if (tween != null)
            {
                if (tween.IsActive())
                {
                    if (!regenerateIfExists) return;
                    tween.Kill();
                }
                tween = null;
            }

            GameObject go = targetIsSelf || targetGO == null ? gameObject : targetGO;
            Tween created = null;
            switch (animationType)
            {
                case AnimationType.Move:
                    RectTransform rt = go.transform as RectTransform;
                    if (rt != null) created = rt.DOAnchorPos(new Vector2(endValueV3.x, endValueV3.y), duration, optionalBool0);
                    else created = go.transform.DOMove(endValueV3, duration, optionalBool0);
                    break;
                case AnimationType.LocalMove:
                    created = go.transform.DOLocalMove(endValueV3, duration, optionalBool0);
                    break;
                case AnimationType.Rotate:
                    created = go.transform.DORotate(endValueV3, duration, optionalRotationMode);
                    break;
                case AnimationType.LocalRotate:
                    created = go.transform.DOLocalRotate(endValueV3, duration, optionalRotationMode);
                    break;
                case AnimationType.Scale:
                    created = go.transform.DOScale(optionalBool0 ? new Vector3(endValueFloat, endValueFloat, endValueFloat) : endValueV3, duration);
                    break;
                // Only a Graphic is coloured and only a CanvasGroup or a Graphic is faded in this
                // stub, whereas DOTween Pro also colours and fades other targets, such as a
                // SpriteRenderer.
                case AnimationType.Color:
                    Graphic colored = Find<Graphic>(go);
                    if (colored != null) created = colored.DOColor(endValueColor, duration);
                    break;
                case AnimationType.Fade:
                    CanvasGroup group = Find<CanvasGroup>(go);
                    if (group != null) created = group.DOFade(endValueFloat, duration);
                    else
                    {
                        Graphic faded = Find<Graphic>(go);
                        if (faded != null) created = faded.DOFade(endValueFloat, duration);
                    }
                    break;
                case AnimationType.FillAmount:
                    Image image = Find<Image>(go);
                    if (image != null) created = image.DOFillAmount(endValueFloat, duration);
                    break;
            }
            if (created == null)
            {
                Debug.LogWarning("DOTweenAnimation on " + name + ": no tween for " + animationType);
                return;
            }

            if (isFrom) ((Tweener)created).From(isRelative);
            else created.SetRelative(isRelative);
            created.SetTarget(go).SetDelay(delay).SetLoops(loops, loopType).SetAutoKill(autoKill)
                .OnKill(() => { if (tween == created) tween = null; });
            // Only the ease type is applied here, whereas DOTween Pro also passes the overshoot or
            // amplitude and the period, and uses an AnimationCurve when the ease is
            // INTERNAL_Custom.
            created.SetEase(easeType);
            if (!string.IsNullOrEmpty(id)) created.SetId(id);
            created.SetUpdate(updateType, isIndependentUpdate);
            tween = created;
            if (andPlay) created.Play();
            else created.Pause();
        }

        // The serialized target when it sits on the animated object, else that object's own.
        T Find<T>(GameObject go) where T : Component
        {
            T found = target as T;
            if (found != null && found.gameObject == go) return found;
            return go.GetComponent<T>();
        }

        public void DORestart()
        {
            if (tween != null) tween.Restart();
        }

        public void DORewind()
        {
            if (tween != null) tween.Rewind();
        }

        public void DOKill()
        {
            if (tween != null) tween.Kill();
            tween = null;
        }
    }
}
