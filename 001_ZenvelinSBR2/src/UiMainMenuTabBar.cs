using System;
using Zenvelin.Helpers;
using Zenvelin.InputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The menu's tab bar. Each tab shows its screen on the TabContent stack (Regions: UiRegions,
    /// Inventory: UiInventory) after clearing whatever that stack showed before. While a race is
    /// still active behind the menu (opened from the pause screen) a resume button leads back.
    /// </summary>
    public class UiMainMenuTabBar : UiBaseForMatrix<UiStack>
    {
        /// <summary>
        /// LastOpened is no tab of its own: it reopens the tab shown last (Regions at first).
        /// </summary>
        public enum TabId { Regions, Inventory, LastOpened }

        public UiRegions UiRegions;
        public UiInventory UiInventory;

        public GameObject RegionsTabBtn;
        public GameObject InventoryTabBtn;
        public GameObject MetaMenuBtn;
        public GameObject ResumeRaceBtn;
        public TextMeshProUGUI RegionsTabTf;
        public TextMeshProUGUI InventoryTabTf;

        protected TabId currentTab = TabId.Regions;
        public TabId CurrentTab => currentTab;

        protected Action<TabId> onTabChanged;
        protected Action onOpenMetaMenu;

        public override UiStack GetUiStack()
        {
            return UiStack.TabBar;
        }

        public void InitDelegates(Action<TabId> onTabChanged, Action onOpenMetaMenu)
        {
            this.onTabChanged = onTabChanged;
            this.onOpenMetaMenu = onOpenMetaMenu;
        }

        public void Awake()
        {
            // The tab screens may live in another loaded scene than the tab bar.
            if (UiRegions == null)
                UiRegions = Utils.FindObjectInAllLoadedScenes<UiRegions>(true);
            if (UiInventory == null)
                UiInventory = Utils.FindObjectInAllLoadedScenes<UiInventory>(true);
        }

        public void SwitchToMenu(TabId tabId, bool gameIsActive)
        {
            SetActiveAndInput(true);
            ResumeRaceBtn.SetActive(gameIsActive);
            SwitchTab(tabId);
        }

        public void SwitchToGame()
        {
            UiBaseForMatrix<UiStack>.DisableInputAndDeactivateAllOnStack(InputMatrixProvider, UiStack.TabContent);
            SetActiveAndInput(false);
        }

        public void SwitchTab(TabId tabId)
        {
            if (tabId == TabId.LastOpened)
                tabId = currentTab;
            currentTab = tabId;

            // Clears UiRegions, UiLevels or UiInventory, whichever is on top, before the new screen.
            UiBaseForMatrix<UiStack>.DisableInputAndDeactivateAllOnStack(InputMatrixProvider, UiStack.TabContent);
            UiRegions.SetActiveAndInput(false);
            UiInventory.SetActiveAndInput(false);

            if (tabId == TabId.Inventory)
                UiInventory.SetActiveAndInput(true);
            else
                UiRegions.SetActiveAndInput(true);

            // The open tab's button is not interactable, which also marks it as selected.
            setTabButtonSelected(RegionsTabBtn, tabId == TabId.Regions);
            setTabButtonSelected(InventoryTabBtn, tabId == TabId.Inventory);

            onTabChanged?.Invoke(tabId);
        }

        protected void setTabButtonSelected(GameObject tabBtn, bool selected)
        {
            var button = tabBtn.GetComponent<Button>();
            if (button != null)
                button.interactable = !selected;
        }

        public void OnLanguageChanged()
        {
            RegionsTabTf.SetTermAndLocalizeFont("TabRegions", Localize.Font.FontHeader);
            InventoryTabTf.SetTermAndLocalizeFont("TabInventory", Localize.Font.FontHeader);

            // The shown tab screen is relabelled too.
            if (UiRegions != null && UiRegions.IsActive())
                UiRegions.UpdateVisuals();
            if (UiInventory != null && UiInventory.IsActive())
                UiInventory.UpdateVisuals();
        }

        public override bool OnPointerClick(GameObject target)
        {
            if (target == RegionsTabBtn)
            {
                if (currentTab != TabId.Regions)
                    SwitchTab(TabId.Regions);
                return true;
            }
            if (target == InventoryTabBtn)
            {
                if (currentTab != TabId.Inventory)
                    SwitchTab(TabId.Inventory);
                return true;
            }
            if (target == MetaMenuBtn)
            {
                onOpenMetaMenu?.Invoke();
                return true;
            }
            if (target == ResumeRaceBtn)
            {
                Main.Instance.Menu.RequestGame(true);
                return true;
            }
            return false;
        }
    }
}
