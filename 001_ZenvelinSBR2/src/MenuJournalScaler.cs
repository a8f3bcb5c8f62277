/*
 * Stretches the journal horizontally with the screen aspect ratio, in edit mode too through
 * ExecuteAlways, and restores unit scale on disable.
 */
using UnityEngine;


namespace Zenvelin.SBR2
{
    [ExecuteAlways]
    public class MenuJournalScaler : MonoBehaviour
    {
        public GameObject Journal;
        public float JournalAspectRatioRef = 1.71f; // 16.25 / 9.5
        protected float previousAspect;

        protected void OnEnable()
        {
            previousAspect = 0;
            Update();
        }

        protected void Update()
        {
            float aspect = (float)Screen.width / Screen.height;
            if (Mathf.Abs(aspect - previousAspect) > 0.01f)
            {
                previousAspect = aspect;
                // Example: 1920 by 1080 gives 1.778 / 1.71, about 1.04. Aspect changes of 0.01 or
                // less skip the rescale.
                float newScale = aspect / JournalAspectRatioRef;
                Journal.transform.localScale = new Vector3(newScale, 1.09f, 1);
            }
        }

        protected void OnDisable()
        {
            Journal.transform.localScale = Vector3.one;
        }
    }
}
