using DG.Tweening;
using UnityEngine;

namespace Zenvelin.Helpers.Tweening
{
    /// <summary>
    /// Tweens a piece of UI out as one: its CanvasGroup fades to 0 while it slides by OutOffset.
    /// isTweening is true until the tween is done. Enabling the object puts it back in place.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class UiTweenGroup : MonoBehaviour
    {
        public float DurationInSec = 0.3f;
        public Vector3 OutOffset = new Vector3(0f, -50f, 0f);
        public Ease Ease = Ease.InCubic;

        [System.NonSerialized]
        public bool isTweening;

        protected CanvasGroup canvasGroup;
        protected Sequence sequence;
        protected Vector3 restingPosition;
        protected bool restingPositionKnown;

        public void OnEnable()
        {
            // Enabling the object undoes a finished or interrupted TweenOut: the sequence is
            // killed, and the position and alpha are reset.
            UtilsDoTween.KillIfActive(sequence);
            isTweening = false;
            if (restingPositionKnown)
                transform.localPosition = restingPosition;
            // Nothing else restores the alpha, so a group tweened out while it stays enabled
            // remains invisible.
            getCanvasGroup().alpha = 1f;
        }

        public void OnDisable()
        {
            UtilsDoTween.KillIfActive(sequence);
            isTweening = false;
        }

        protected CanvasGroup getCanvasGroup()
        {
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            return canvasGroup;
        }

        public void TweenOut()
        {
            UtilsDoTween.KillIfActive(sequence);
            // The resting position is captured only on the first TweenOut. Later calls that start
            // mid-slide still aim at restingPosition + OutOffset, for example (0,0,0) → (0,-50,0).
            if (!restingPositionKnown)
            {
                restingPosition = transform.localPosition;
                restingPositionKnown = true;
            }

            // The flag is set only after the old sequence has been killed.
            isTweening = true;
            sequence = DOTween.Sequence();
            sequence.Insert(0f, getCanvasGroup().DOFade(0f, DurationInSec).SetEase(Ease));
            sequence.Insert(0f, transform.DOLocalMove(restingPosition + OutOffset, DurationInSec).SetEase(Ease));
            sequence.OnComplete(() => isTweening = false);
            // OnKill clears the flag too, so a sequence killed by OnEnable, OnDisable or another
            // TweenOut does not leave isTweening true.
            sequence.OnKill(() => isTweening = false);
        }
    }
}
