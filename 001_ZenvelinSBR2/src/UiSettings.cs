/*
 * Switches the settings pages by tab and acts as the single input receiver for them.
 * ShowTabAndContent checks the requested tab, stores it in currentTab and activates one page.
 * getShownContent maps currentTab back to that page. Every key and pointer event, apart from the
 * tab, close and back handling, is passed to that page through the two interface views. Enabling
 * the overlay again restores the last tab.
 */
using Zenvelin.Helpers;
using Zenvelin.Helpers.Control;
using Zenvelin.InputSystem;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Settings overlay with one tab per settings page. The pages are plain MonoBehaviours that
    /// never join the input matrix, so this screen forwards keys and pointer events to the page
    /// shown. Tab 3 (Controls) shows the touch page on touch devices and the keyboard page
    /// otherwise; the debug tab exists only in debug builds.
    /// </summary>
    public class UiSettings : UiBaseForMatrix<UiStack>
    {
        public const int TabGeneral = 0;
        public const int TabGraphics = 1;
        public const int TabDebug = 2;
        public const int TabControls = 3;

        public GameObject TabGeneralBtn;
        public GameObject TabGraphicsBtn;
        public GameObject TabDebugBtn;
        public GameObject TabControlsBtn;
        public GameObject CloseBtn;

        public UiSettingsContentGeneral ContentGeneral;
        public UiSettingsContentGraphics ContentGraphics;
        public UiSettingsContentDebug ContentDebug;
        public UiSettingsContentControlsKeyboard ContentControlsKeyboard;
        public UiSettingsContentControlsTouch ContentControlsTouch;

        /// <summary>
        /// Kept across closing and reopening, since OnEnable shows it again.
        /// </summary>
        protected int currentTab = TabGeneral;
        public int CurrentTab => currentTab;

        public override UiStack GetUiStack()
        {
            return UiStack.MenuOverlay;
        }

        public void OnEnable()
        {
            // Runs on each enable, so the touch or keyboard choice for the controls page follows
            // the current control mode.
            TabDebugBtn.SetActive(Config.Debug);
            ShowTabAndContent(currentTab);
        }

        public void ShowTabAndContent(int tabId)
        {
            // Invalid ids fall back to General. For example, 5, -1, or the debug tab 2 in a
            // non-debug build all show tab 0.
            if (tabId < TabGeneral || tabId > TabControls || (tabId == TabDebug && !Config.Debug))
                tabId = TabGeneral;
            currentTab = tabId;

            bool touch = ControlDetector.Instance.Mode == ControlMode.Touch;
            ContentGeneral.gameObject.SetActive(tabId == TabGeneral);
            ContentGraphics.gameObject.SetActive(tabId == TabGraphics);
            ContentDebug.gameObject.SetActive(tabId == TabDebug);
            // A valid tab activates exactly one page; the controls tab picks one of its two pages
            // by the touch flag.
            ContentControlsKeyboard.gameObject.SetActive(tabId == TabControls && !touch);
            ContentControlsTouch.gameObject.SetActive(tabId == TabControls && touch);
        }

        protected MonoBehaviour getShownContent()
        {
            switch (currentTab)
            {
                case TabGraphics: return ContentGraphics;
                case TabDebug: return ContentDebug;
                // Chooses by which controls page is active, matching what ShowTabAndContent last
                // set instead of reading the control mode again.
                case TabControls: return ContentControlsTouch.gameObject.activeSelf ? (MonoBehaviour)ContentControlsTouch : ContentControlsKeyboard;
                default: return ContentGeneral;
            }
        }

        protected IUiEventReceiver uiReceiver => getShownContent() as IUiEventReceiver;
        protected IKeyEventReceiver keyReceiver => getShownContent() as IKeyEventReceiver;

        public override bool OnKeyDown(KeyCode key)
        {
            // Back closes the overlay before the page is asked, so the pages never receive the
            // back key.
            if (UtilsInput.BackPressed())
            {
                SetActiveAndInput(false);
                return true;
            }
            return keyReceiver.OnKeyDown(key);
        }

        public override bool OnKeyUp(KeyCode key)
        {
            return keyReceiver.OnKeyUp(key);
        }

        public override bool OnPointerClick(GameObject target)
        {
            // Maps the clicked tab button to its id, and any other target to -1.
            int tab = target == TabGeneralBtn ? TabGeneral
                    : target == TabGraphicsBtn ? TabGraphics
                    : target == TabDebugBtn ? TabDebug
                    : target == TabControlsBtn ? TabControls : -1;
            if (tab >= 0)
            {
                ShowTabAndContent(tab);
                return true;
            }
            if (target == CloseBtn)
            {
                SetActiveAndInput(false);
                return true;
            }
            // Clicks that are not on a tab or the close button go to the page shown.
            return uiReceiver.OnPointerClick(target);
        }

        public override bool OnPointerDown(GameObject target)
        {
            return uiReceiver.OnPointerDown(target);
        }

        public override bool OnPointerUp(GameObject target)
        {
            return uiReceiver.OnPointerUp(target);
        }

        public override bool OnTouchStart(GameObject target)
        {
            return uiReceiver.OnTouchStart(target);
        }

        public override bool OnTouchEnd(GameObject target)
        {
            return uiReceiver.OnTouchEnd(target);
        }
    }
}
