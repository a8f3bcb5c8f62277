using TMPro;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Frames-per-second label. Main switches the whole object with ShowInGameHUDs; the label itself
    /// follows the save game's ShowFps and the debug HUD flag (the rule of UiBuildInfo).
    /// </summary>
    public class UiFps : MonoBehaviour
    {
        public SaveGameProvider SaveGameProvider;
        public RuntimeDataProvider RuntimeDataProvider;

        public TextMeshProUGUI FpsTf;
        public float UpdateIntervalInSec = 0.5f;

        protected int frames;
        protected float elapsedSec;

        public void OnEnable()
        {
            frames = 0;
            elapsedSec = 0;
            UpdateVisibility();
        }

        public void UpdateVisibility()
        {
            // Only the label is switched, so Main's per-frame activation of the object does not
            // fight with this rule.
            FpsTf.enabled = SaveGameProvider.SaveGame.ShowFps && (RuntimeDataProvider.Data == null || RuntimeDataProvider.Data.ShowDebugHUDs);
        }

        public void Update()
        {
            // Unscaled time, so a paused game (time scale 0) still reports its frame rate.
            frames++;
            elapsedSec += Time.unscaledDeltaTime;
            if (elapsedSec >= UpdateIntervalInSec)
            {
                FpsTf.text = Mathf.RoundToInt(frames / elapsedSec) + " fps";
                frames = 0;
                elapsedSec = 0;
            }
        }
    }
}
