/*
 * Builds the inventory tab from the save game's Inventory: one button per shown slot, one per item
 * fitting the selected slot (or per map), and action buttons for the selected item. UpdateVisuals
 * rebuilds every label after each click or change and reuses buttons by index, so slotButtons
 * lines up with ShownSlots and itemButtons with shownItems. OnPointerClick maps the clicked object
 * back to a slot, an item or an action. Equipping, selling and upgrading change the inventory,
 * persist the save game and redraw. Slot unlocking and upgrading run as tasks through Main and
 * show dialogs around the redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenvelin.Helpers;
using Zenvelin.InputSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Inventory tab: the action and bike slots with their equipped items, and the items that fit
    /// the selected slot (or the map items). The selected item can be equipped to (or taken off)
    /// the slot, sold, upgraded, or, for a map, ridden as an Explore race. A locked slot offers
    /// DialogUnlockSlot. Every change is persisted; sales and upgrades are uploaded too.
    /// </summary>
    public class UiInventory : UiBaseForMatrix<UiStack>
    {
        /// <summary>
        /// The order matters: a slot's position here is the index of its button in slotButtons,
        /// which OnPointerClick uses to map a click back to the slot.
        /// </summary>
        public static readonly SlotCategory[] ShownSlots =
        {
            SlotCategory.Action0, SlotCategory.Action1, SlotCategory.Action2,
            SlotCategory.Bike0, SlotCategory.Bike1, SlotCategory.Bike2,
            SlotCategory.Bike3, SlotCategory.Bike4, SlotCategory.Bike5
        };

        public SaveGameProvider SaveGameProvider;

        /// <summary>
        /// Inactive templates; copies are named "Btn Slot &lt;SlotCategory&gt;" and "Btn Item N".
        /// </summary>
        public GameObject SlotBtnTemplate;
        public GameObject ItemBtnTemplate;
        public GameObject MapsBtn;

        public TextMeshProUGUI SelectedItemTf;
        public GameObject EquipBtn;
        public GameObject SellBtn;
        public TextMeshProUGUI SellPriceTf;
        public GameObject UpgradeBtn;
        public TextMeshProUGUI UpgradePriceTf;
        public GameObject PlayMapBtn;
        public GameObject SettingsBtn;

        protected List<GameObject> slotButtons = new List<GameObject>();
        /// <summary>
        /// Buttons are created on demand and kept. Only the first shownItems.Count item buttons are
        /// active; surplus ones are hidden, not destroyed.
        /// </summary>
        protected List<GameObject> itemButtons = new List<GameObject>();
        protected List<Item> shownItems = new List<Item>();

        /// <summary>
        /// This slot's items are listed while showMaps is false; it starts at the first action
        /// slot.
        /// </summary>
        protected SlotCategory selectedSlot = SlotCategory.Action0;
        /// <summary>
        /// Set by MapsBtn and reset by a click on an unlocked slot.
        /// </summary>
        protected bool showMaps;
        protected Item selectedItem;

        protected OnLevelStartRequested onLevelStartRequested;
        protected Action onOpenSettings;

        /// <summary>
        /// Read from the save game on each access; when it is null, UpdateVisuals draws nothing.
        /// </summary>
        protected Inventory inventory => SaveGameProvider.SaveGame.Inventory;

        public override UiStack GetUiStack()
        {
            return UiStack.TabContent;
        }

        public void InitDelegates(OnLevelStartRequested onLevelStartRequested, Action onOpenSettings)
        {
            this.onLevelStartRequested = onLevelStartRequested;
            this.onOpenSettings = onOpenSettings;
        }

        public void OnEnable()
        {
            UpdateVisuals();
        }

        public void UpdateVisuals()
        {
            // Without an inventory the previous labels and buttons stay as they were.
            if (inventory == null)
                return;

            // Slots
            for (int i = 0; i < ShownSlots.Length; i++)
            {
                var slot = ShownSlots[i];
                var btn = getButton(slotButtons, SlotBtnTemplate, i, "Btn Slot " + slot);
                var item = inventory.GetItemInSlot(slot);
                // A locked slot reads as locked before its item is looked at.
                string text = !inventory.IsSlotUnlocked(slot) ? Localize.Term("SlotLocked")
                            : item != null ? item.GetName() : Localize.Term("SlotEmpty");
                // The "> " prefix marks the selected slot, but not while maps are listed.
                setLabel(btn, (!showMaps && slot == selectedSlot ? "> " : "") + text);
            }

            // Items fitting the selected slot, or all maps
            shownItems = showMaps ? inventory.GetItemsInCategory(MechanicCategory.Map)
                                  : inventory.GetItemsInCategory(InventorySlot.SlotCategoryToMechanicCategory(selectedSlot));
            // Drops a selection that is not in the new list, for example after selling it or
            // switching slot, so the action buttons are hidden instead of acting on an unlisted
            // item.
            if (selectedItem != null && !shownItems.Contains(selectedItem))
                selectedItem = null;

            for (int i = 0; i < shownItems.Count; i++)
            {
                var item = shownItems[i];
                var btn = getButton(itemButtons, ItemBtnTemplate, i, "Btn Item " + i);
                string text = (item == selectedItem ? "> " : "") + item.GetName() + " " + Config.ItemPowerToStringWithIcon(item, "", false);
                if (inventory.IsItemInSlots(item))
                    text += " (" + Localize.Term("Equipped") + ")";
                setLabel(btn, text);
            }
            // For example, 5 items listed after an earlier 8 leave buttons 5 to 7 inactive.
            for (int i = shownItems.Count; i < itemButtons.Count; i++)
                itemButtons[i].SetActive(false);

            updateSelectedItem();
        }

        protected void updateSelectedItem()
        {
            bool hasItem = selectedItem != null;
            // A map can only be sold or played, so equip and upgrade are hidden for it.
            bool isMap = hasItem && selectedItem.Category == MechanicCategory.Map;
            EquipBtn.SetActive(hasItem && !isMap);
            SellBtn.SetActive(hasItem);
            // The upgrade button disappears once the item reaches Config.ItemMaxNumOfUpgrades.
            UpgradeBtn.SetActive(hasItem && !isMap && selectedItem.Upgrades < Config.ItemMaxNumOfUpgrades);
            PlayMapBtn.SetActive(isMap);

            if (!hasItem)
            {
                SelectedItemTf.text = "";
                SellPriceTf.text = "";
                UpgradePriceTf.text = "";
                return;
            }

            SelectedItemTf.SetTextAndLocalizeFont(selectedItem.GetName() + "\n" + Config.ItemPowerToStringWithIcon(selectedItem, "", false), Localize.Font.FontText);
            SellPriceTf.text = priceText(ItemFactory.GetItemSellingPrice(selectedItem));
            // The price is only computed while the button shows; otherwise UpgradePriceTf keeps
            // its previous text.
            if (UpgradeBtn.activeSelf)
                UpgradePriceTf.text = priceText(getUpgradePrice(selectedItem));
        }

        protected ResourceBundle getUpgradePrice(Item item)
        {
            var saveGame = SaveGameProvider.SaveGame;
            // The price depends on the player's progress (highest difficulty, region and level
            // reached) as well as on the item.
            return ItemFactory.GetItemUpgradePrice(item, saveGame.GetMaxDifficulty(), saveGame.GetMaxRegion(), saveGame.GetMaxLevel());
        }

        protected static string priceText(ResourceBundle bundle)
        {
            // Only resources with a positive amount are listed, separated by spaces; a bundle with
            // none gives an empty string.
            return string.Join(" ", bundle.Resources.Where(p => p.Value > 0).Select(p => Config.ResourceAndAmountToStringWithIcon(p.Key, p.Value)));
        }

        protected GameObject getButton(List<GameObject> buttons, GameObject template, int index, string name)
        {
            // The template is kept inactive so it does not show as a button of its own; each copy
            // is activated separately.
            template.SetActive(false);
            if (index >= buttons.Count)
            {
                // Buttons are only appended, never removed, so the same index keeps the same
                // object across redraws.
                buttons.Add(UtilsGame.InstantiateButton(template, InputMatrixProvider));
            }
            var btn = buttons[index];
            btn.name = name;
            btn.SetActive(true);
            return btn;
        }

        protected static void setLabel(GameObject btn, string text)
        {
            // Inactive children are searched too; a button without a label is left untouched.
            var label = btn.GetComponentInChildren<TextMeshProUGUI>(true);
            if (label != null)
                label.SetTextAndLocalizeFont(text, Localize.Font.FontText);
        }

        public override bool OnPointerClick(GameObject target)
        {
            // Slot buttons are checked first; their index is valid in ShownSlots because both
            // lists are filled in the same order.
            int index = slotButtons.IndexOf(target);
            if (index >= 0)
            {
                onSlotClicked(ShownSlots[index]);
                return true;
            }

            index = itemButtons.IndexOf(target);
            // The bound check ignores surplus buttons left over from a longer list.
            if (index >= 0 && index < shownItems.Count)
            {
                selectedItem = shownItems[index];
                UpdateVisuals();
                return true;
            }

            if (target == MapsBtn)
            {
                // Maps replace the slot's item list, and the selection is cleared because it came
                // from that list.
                showMaps = true;
                selectedItem = null;
                UpdateVisuals();
            }
            else if (target == SettingsBtn)
                onOpenSettings?.Invoke();
            else if (target == EquipBtn)
                equipSelectedItem();
            else if (target == SellBtn)
                sellSelectedItem();
            else if (target == UpgradeBtn)
                Main.Instance.ExecTaskAsync(upgradeSelectedItem);
            else if (target == PlayMapBtn)
                playSelectedMap();
            else
                return false;
            return true;
        }

        protected void onSlotClicked(SlotCategory slot)
        {
            // A locked slot is not selected; the unlock dialog runs as a task, and the tab redraws
            // only when it reports success.
            if (!inventory.IsSlotUnlocked(slot))
            {
                Main.Instance.ExecTaskAsync(async (ct) =>
                {
                    if (await Main.Instance.UnlockSlotDialog(ct, slot))
                        UpdateVisuals();
                });
                return;
            }

            showMaps = false;
            selectedSlot = slot;
            selectedItem = null;
            UpdateVisuals();
        }

        protected void equipSelectedItem()
        {
            // Maps fit no slot, so equipping is ignored while they are listed.
            if (selectedItem == null || showMaps)
                return;

            // Equipping the item already in the slot takes it off again.
            if (inventory.GetItemInSlot(selectedSlot) == selectedItem)
                inventory.SetItemInSlot(selectedSlot, null);
            else
                inventory.SetItemInSlot(selectedSlot, selectedItem);

            // The change is persisted but, unlike a sale or an upgrade, not uploaded.
            SaveGameProvider.Persist();
            UpdateVisuals();
        }

        protected void sellSelectedItem()
        {
            if (selectedItem == null)
                return;

            Inventory.SellItem(selectedItem, SaveGameProvider.SaveGame, inventory);
            // The sold item is gone, so the selection is cleared before the redraw.
            selectedItem = null;
            SaveGameProvider.Persist();
            SaveGameProvider.Upload("item sold");
            UpdateVisuals();
        }

        protected async Task upgradeSelectedItem(CancellationToken ct)
        {
            // The item is captured at the start because selectedItem can change while the dialogs
            // are awaited.
            var item = selectedItem;
            if (item == null || item.Upgrades >= Config.ItemMaxNumOfUpgrades)
                return;

            // The snapshot and the price are taken before UpgradeItem changes the item, so the
            // info dialog can compare old and new data and the out-of-resources dialog shows the
            // price that failed.
            var preUpgradeItemData = item.GetSerializableData();
            var price = getUpgradePrice(item);
            if (Inventory.UpgradeItem(item, SaveGameProvider.SaveGame))
            {
                SaveGameProvider.Persist();
                SaveGameProvider.Upload("item upgraded");
                UpdateVisuals();
                // The redraw comes first, so the tab already shows the upgraded item behind the
                // dialog.
                await DialogUpgradeInfo.Spawn(ct, item, preUpgradeItemData);
            }
            else
            {
                await Main.Instance.OutOfResourcesDialog(ct, price, DialogOutOfResources.Reason.Unknown);
                // The redraw follows the dialog, as resources may have changed there.
                UpdateVisuals();
            }
        }

        protected void playSelectedMap()
        {
            if (selectedItem == null || selectedItem.Map == null)
                return;

            // The map names a difficulty, region and level; the first matching level config is
            // ridden, and a map that matches none starts nothing.
            var levelConfig = Config.Levels.FirstOrDefault(l => selectedItem.Map.Matches(l.Difficulty, l.Region, l.Level));
            if (levelConfig != null)
                onLevelStartRequested?.Invoke(RaceType.Explore, levelConfig, null, selectedItem);
        }
    }
}
