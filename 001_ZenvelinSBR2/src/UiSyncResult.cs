using System.Collections;
using TMPro;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A short toast telling whether a sync with the server worked, e.g. "Sync OK SaveG.". The toast
    /// container is shown for DurationInSec of real time; a new result restarts the timer.
    /// </summary>
    public class UiSyncResult : MonoBehaviour
    {
        public GameObject ToastCtn;
        public TextMeshProUGUI TextTf;
        public GameObject SuccessIcon;
        public GameObject FailIcon;
        public float DurationInSec = 2f;

        protected Coroutine hideCoroutine;

        public void Show(bool success, string appendix)
        {
            TextTf.text = (success ? "Sync OK" : "Sync failed") + (string.IsNullOrEmpty(appendix) ? "" : " " + appendix);
            TextTf.color = success ? Color.green : Color.red;
            SuccessIcon.SetActive(success);
            FailIcon.SetActive(!success);
            ToastCtn.SetActive(true);

            if (hideCoroutine != null)
                StopCoroutine(hideCoroutine);
            hideCoroutine = StartCoroutine(hideAfterDelay());
        }

        protected IEnumerator hideAfterDelay()
        {
            yield return new WaitForSecondsRealtime(DurationInSec);
            ToastCtn.SetActive(false);
            hideCoroutine = null;
        }
    }
}
