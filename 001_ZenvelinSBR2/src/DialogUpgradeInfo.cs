/*
 * Modal dialog that compares an item's power before and after an upgrade. Spawn loads the dialog
 * scene additively and fills it through SetData. It then awaits showAfterLoad and returns the
 * confirm result. show keeps the confirm button hidden for two seconds before passing control to
 * the base dialog.
 */
using Zenvelin.Helpers;
using Zenvelin.SBR2;
using Zenvelin.UIHelpers;
using System;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Zenvelin.SBR2.Shop;

namespace Zenvelin.SBR2
{
    public class DialogUpgradeInfo : DialogModalConfirm
    {
        public TextMeshProUGUI NameTf;
        public UiItem UiItem;
        public TextMeshProUGUI PowerDeltaTf;
        public TextMeshProUGUI PowerTf;

        protected Item item;
        protected ItemData preUpgradeItemData;

        public static async Task<bool> Spawn(CancellationToken ct, Item item, ItemData preUpgradeItemData)
        {
            var dialog = await UtilsAsync.LoadScene<DialogUpgradeInfo>("DialogUpgradeInfo", LoadSceneMode.Additive, ct);
            // Must run after the scene has loaded, because SetData writes to the loaded dialog's
            // text fields and item view.
            dialog.SetData(item, preUpgradeItemData);
            var result = await dialog.showAfterLoad(ct);
            return result;
        }

        protected void SetData(Item item, ItemData preUpgradeItemData)
        {
            this.item = item;
            this.preUpgradeItemData = preUpgradeItemData;

            UiItem.SetData(item);

            // Both values are denormalized before subtracting, so the gain is in the same units as
            // the shown power. The old value comes from preUpgradeItemData, the new one from item.
            var powerGain = Config.DenormalizePower(Config.CalcItemPower(item)) - Config.DenormalizePower(Config.CalcItemPower(preUpgradeItemData));
            PowerDeltaTf.text = Config.ItemPowerToStringWithIcon(powerGain);
            NameTf.text = item.GetName();
            // Builds "old arrow new", with the arrow at 70% size. The old side is built from the
            // pre-upgrade data and the new side from item.
            PowerTf.text = Config.ItemPowerToStringWithIcon(Config.DenormalizePower(Config.CalcItemPower(preUpgradeItemData)), "", false) + " <size=70%>" + Config.TextArrowRight + "</size> " + Config.ItemPowerToStringWithIcon(item, "", false);
        }

        protected async override Task<bool> show(CancellationToken ct)
        {
            // inhibit buttons at the start
            ButtonConfirm.gameObject.SetActive(false);
            // The button stays hidden during this wait, so the dialog can't be confirmed right
            // away. ct is not passed to this wait.
            await Awaiters.SecondsRealtime(2.0f);
            ButtonConfirm.gameObject.SetActive(true);

            var result = await base.show(ct);
            return result;
        }
    }
}
