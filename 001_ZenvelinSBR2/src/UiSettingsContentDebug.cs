/*
 * Debug settings panel. It nudges the camera distance offset, switches the frame-rate limit,
 * toggles HUD flags in runtime data, and can wipe all saved data and quit. Clicks are matched by a
 * substring of the button name, and each branch updates its state and then the text field that
 * shows it. The Game component is found by tag on first use and cached. Only pointer clicks are
 * handled; every other input callback returns false.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenvelin.InputSystem;
using System.Collections;
using System.Collections.Generic;
using Zenvelin.Helpers;
using TMPro;

namespace Zenvelin.SBR2
{
    public class UiSettingsContentDebug : MonoBehaviour, IUiEventReceiver, IKeyEventReceiver
    {
        public UserAnchorProvider UserAnchorProvider;
        public SaveGameProvider SaveGameProvider;
        public RuntimeDataProvider RuntimeDataProvider;

        public TextMeshProUGUI CamOffsetTf;
        public TextMeshProUGUI FpsLimitTf;
        public TextMeshProUGUI HudVisibleTf;
        public TextMeshProUGUI InGameUiVisibleTf;
        
        protected Game game;
        /// <summary>
        /// Looked up once by the "game" tag and cached; later calls reuse the stored component.
        /// </summary>
        public Game Game
        {
            get
            {
                if (this.game == null)
                {
                    this.game = GameObject.FindGameObjectWithTag("game").GetComponent<Game>();
                }

                return this.game;
            }
        }

        public void OnEnable()
        {
            this.updateFpsText();
            this.updateHudText();
            this.updateCamOffsetText();
        }

        public bool OnKeyUp(KeyCode key)
        {
            return false;
        }

        public bool OnPointerClick(GameObject target)
        {
            if (target.transform.IsChildOf(this.transform))
            {
                Debug.Log("clicked");
                if (target.name.Contains("Btn Main Cam Minus"))
                {
                    // Minus adds 1 to the offset, clamped to −10..8. The label shows the negated
                    // offset, so the shown number goes down: offset 7 becomes 8, shown as −8, and
                    // a further click stays at 8.
                    this.Game.Cameraman.DistanceOffset = Mathf.Clamp(this.Game.Cameraman.DistanceOffset + 1f, -10, 8);
                    this.updateCamOffsetText();
                    return true;
                }
                
                if (target.name.Contains("Btn Main Cam Plus"))
                {
                    // Plus subtracts 1 with the same clamp, raising the shown number, down to an
                    // offset of −10 (shown as 10).
                    this.Game.Cameraman.DistanceOffset = Mathf.Clamp(this.Game.Cameraman.DistanceOffset - 1f, -10, 8);
                    this.updateCamOffsetText();
                    return true;
                }

                if (target.name.Contains("Btn Main Debug Reset Completely"))
                {
                    // Save game and user anchors are wiped and the cleared save persisted before
                    // the app quits one second later.
                    this.SaveGameProvider.SaveGame.Reset(resetInitializationData: true);
                    this.SaveGameProvider.Persist();
                    this.UserAnchorProvider.DoReset(delete: true);
                    StartCoroutine(this.quitDelayed(1f));
                    return true;
                }

                if (target.name.Contains("Btn Main Toggle Fps"))
                {
                    // The limit switches between 30 and the display refresh rate. Any value below
                    // 30, such as −1, is left unchanged, and only the label is redrawn.
                    if (Application.targetFrameRate > 30)
                    {
                        Application.targetFrameRate = 30;
                    }
                    else if (Application.targetFrameRate == 30)
                    {
                        Application.targetFrameRate = Screen.currentResolution.refreshRate;
                    }

                    this.updateFpsText();
                    return true;
                }

                if (target.name.Contains("Btn Main Toggle HUD"))
                {
                    // Held in runtime data and not persisted, unlike the save-game settings.
                    this.RuntimeDataProvider.Data.ShowInGameHUDs = !this.RuntimeDataProvider.Data.ShowInGameHUDs;
                    this.updateHudText();
                    return true;
                }
                
                if (target.name.Contains("Btn Main Toggle Debug HUD"))
                {
                    this.RuntimeDataProvider.Data.ShowDebugHUDs = !this.RuntimeDataProvider.Data.ShowDebugHUDs;

                    // The FPS display and all build-info elements are refreshed directly so that
                    // they apply the new debug flag right away.
                    var fpsUi = Utils.FindObjectInAllLoadedScenes<UiFps>(true);
                    if (fpsUi != null)
                        fpsUi.UpdateVisibility();

                    var buildInfos = Utils.FindObjectsInAllLoadedScenes<UiBuildInfo>(true);
                    if (buildInfos != null)
                        buildInfos.ForEach(b => b.UpdateVisibility());
                
                    return true;
                }
                                
                if (target.name.Contains("Show Recordings"))
                {
                    // The flag is only ever set to true here, and it applies to the next level.
                    this.RuntimeDataProvider.Data.DebugShowRecordingsInNextLevel = true;
                    this.updateHudText();
                    return true;
                }
                Debug.Log(this.name +": "+ target.name);
            }

            return false;
        }

        protected IEnumerator quitDelayed(float delayInSec)
        {
            yield return new WaitForSeconds(delayInSec);
            Main.Instance.OnQuitGame();
        }

        public bool OnKeyDown(KeyCode key)
        {
            return false;
        }

        public bool OnPointerDown(GameObject target)
        {
            return false;
        }

        public bool OnPointerUp(GameObject target)
        {
            return false;
        }

        public bool OnTouchEnd(GameObject target)
        {
            return false;
        }

        public bool OnTouchStart(GameObject target)
        {
            return false;
        }

        protected void updateFpsText()
        {
            // Shows the raw targetFrameRate, so −1 appears when no limit is set.
            this.FpsLimitTf.text = "FPS Limit\n<size=70%>is "+Application.targetFrameRate+"</size>";
        }

        protected void updateHudText()
        {
            this.HudVisibleTf.text = "InGame HUDs\n<size=70%>are "+(this.RuntimeDataProvider.Data.ShowInGameHUDs ? "visible" : "hidden")+"</size>";
        }

        protected void updateCamOffsetText()
        {
            // Negated so the label matches the Plus and Minus buttons: a larger offset shows as a
            // smaller number.
            this.CamOffsetTf.text = "Cam Offset\n<size=70%>is "+(-this.Game.Cameraman.DistanceOffset)+"</size>";
        }
    }
}
