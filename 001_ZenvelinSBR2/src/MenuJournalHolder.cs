/*
 * Plays the journal's show and hide clips through a legacy Animation component and reports their
 * lengths for timed waits. Each frame it keeps the journal at whichever camera holder Menu has
 * assigned.
 */
using System;
using UnityEngine;


namespace Zenvelin.SBR2
{
    public class MenuJournalHolder : MonoBehaviour
    {
        public Animation Animations;

        public const string ShowAnimClipName = "JournalShowAnimation";
        public const string HideAnimClipName = "JournalHideAnimation";

        [NonSerialized]
        public Transform CameraHolder;

        /// <summary>
        /// Public so Menu can snap the journal into place right before deactivating it.
        /// </summary>
        public void Update()
        {
            if (CameraHolder != null)
            {
                transform.position = CameraHolder.position;
            }
        }

        public float GetShowAnimLengthInSec()
        {
            return Animations.GetClip(ShowAnimClipName).length;
        }

        public float GetHideAnimLengthInSec()
        {
            return Animations.GetClip(HideAnimClipName).length;
        }

        public void PlayShowAnimation()
        {
            Animations.Play(ShowAnimClipName);
        }

        public void PlayHideAnimation()
        {
            Animations.Play(HideAnimClipName);
        }
    }
}
