/*
 * Asks the player to confirm a shop purchase, showing its cost and what it buys: a resource
 * amount, an item, a map pack, a consumable or a shop refresh. Spawn loads the scene additively,
 * SetData fills every section, and show waits for Yes, No or back, then checks whether the player
 * can pay. On Yes with too few gems or coins, an out-of-gems or out-of-resources dialog opens
 * first, and the result is true only if the cost can be met once it closes. A do-not-ask-again
 * flag in the save game, toggled from inside the dialog, lets refresh purchases skip the dialog
 * entirely.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Zenvelin.Helpers.UI;
using Zenvelin.Helpers;
using Zenvelin.SBR2.client;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace Zenvelin.SBR2
{
	public class DialogShopConfirm : DialogModalYesNo
	{
		public SaveGameProvider SaveGameProvider;
		public RuntimeDataProvider RuntimeDataProvider;

		public TextMeshProUGUI TitleTf;

		public TextMeshProUGUI CostTf;

		public GameObject CoinsCtn;
		public TextMeshProUGUI CoinsTextTf;
		public GameObject ShardsCtn;
		public TextMeshProUGUI ShardsTextTf;
		public GameObject KeysCtn;
		public TextMeshProUGUI KeysTextTf;
		public GameObject AbilityPointsCtn;
		public TextMeshProUGUI AbilityPointsTextTf;

		public GameObject ItemCtn;
		public TextMeshProUGUI ItemTextTf;
		public UiShopConfirmItemDetails ItemDetails;

		public GameObject MapPackCtn;
		public TextMeshProUGUI MapPackTextTf;
		public UiMapPack UiMapPack;

		public GameObject ConsumeableCtn;
		public TextMeshProUGUI ConsumeableAmountTf;
		public TextMeshProUGUI ConsumeableTextTf;
		public TextMeshProUGUI ConsumeableHintTf;
		public UiConsumeable UiConsumeable;

		public GameObject RefreshShopCtn;
		public TextMeshProUGUI RefreshShopTextTf;
		public UiCheckbox RefreshDoNotCheckAgainCbx;

		/// <summary>
		/// Kept from SetData and checked again against the balance when Yes is pressed.
		/// </summary>
		protected ResourceAmount cost;
		/// <summary>
		/// Set by the item or map pack section and passed to the out-of-resources dialog when coins
		/// fall short; stays at the enum's default value when neither section applies.
		/// </summary>
		protected DialogOutOfResources.Reason outOfResourcesReason;

		public enum Reason
		{
			Upgrade
		}

		public static async Task<bool> Spawn(CancellationToken ct, SaveGameProvider saveGameProvider, ResourceAmount cost, ResourceAmount? resource, RefreshingShopItem itemInShop, RefreshingShopMapPack mapPack, Mechanic? consumeable, bool refreshShop)
		{
			// A refresh the player chose not to confirm again returns true at once, without
			// loading the scene or checking the cost here.
			if(refreshShop && saveGameProvider.SaveGame.ShopRefreshDoNotAskAgain)
			{
				return true;
			}

			var dialog = await Helpers.UtilsAsync.LoadScene<DialogShopConfirm>(nameof(DialogShopConfirm), LoadSceneMode.Additive, ct);
			dialog.SetData(cost, resource, itemInShop, mapPack, consumeable, refreshShop);
			return await dialog.showAfterLoad(ct);
		}

		protected void SetData(ResourceAmount cost, ResourceAmount? resource, RefreshingShopItem itemInShop, RefreshingShopMapPack mapPack, Mechanic? consumeable, bool refreshShop)
		{
			this.cost = cost;
			Localize.SetTextAndLocalizeFont(CostTf, Config.ResourceAndAmountToStringWithIcon(cost, " ", true), Localize.Font.FontHeader, Localize.Preset.Shadow);
			// The cost text turns red when the save game cannot cover it right now.
			CostTf.color = SaveGameProvider.SaveGame.HasResource(this.cost) ? Config.ColorWhiteText : Config.ColorWhiteTextRed;

			// Order matters: each later section that applies overwrites TitleTf, so a refresh
			// title beats a consumable, map pack, item or resource title, and an item section
			// clears any resource title.
			SetDataResource(resource);
			SetDataItem(itemInShop);
			SetDataMapPack(mapPack);
			SetDataConsumeable(consumeable);
			SetDataRefreshShop(refreshShop);
        }

		protected void SetDataResource(ResourceAmount? resource)
		{
			// At most one of the four resource containers is visible, matching the resource kind;
			// none is visible when no resource is given.
			CoinsCtn.gameObject.SetActive(resource.HasValue && resource.Value.Resource == Resource.Coin);
            ShardsCtn.gameObject.SetActive(resource.HasValue && resource.Value.Resource == Resource.Shard);
            KeysCtn.gameObject.SetActive(resource.HasValue && resource.Value.Resource == Resource.Key);
            AbilityPointsCtn.gameObject.SetActive(resource.HasValue && resource.Value.Resource == Resource.CapabilityPoint);

			if(resource.HasValue)
			{
                Localize.SetTextAndLocalizeFont(TitleTf, Config.ResourceToLocalizedString(resource.Value.Resource, resource.Value.Amount), Localize.Font.FontHeader, Localize.Preset.Shadow);
                // Token, Chip and any other kind get only the title, since none of the four amount
                // containers is active for them.
                switch (resource.Value.Resource)
                {
					case Resource.Token:
					case Resource.Chip:
					default:
						break;

					case Resource.Coin:
						Localize.SetTextAndLocalizeFont(CoinsTextTf, UtilsGame.FormatNumber(resource.Value.Amount), Localize.Font.FontHeader, Localize.Preset.Shadow);
						break;
					case Resource.Shard:
						Localize.SetTextAndLocalizeFont(ShardsTextTf, UtilsGame.FormatNumber(resource.Value.Amount), Localize.Font.FontHeader, Localize.Preset.Shadow);
						break;
					case Resource.Key:
						Localize.SetTextAndLocalizeFont(KeysTextTf, UtilsGame.FormatNumber(resource.Value.Amount), Localize.Font.FontHeader, Localize.Preset.Shadow);
						break;
					case Resource.CapabilityPoint:
						Localize.SetTextAndLocalizeFont(AbilityPointsTextTf, UtilsGame.FormatNumber(resource.Value.Amount), Localize.Font.FontHeader, Localize.Preset.Shadow);
						break;
				}
            }
		}

		protected void SetDataItem(RefreshingShopItem itemInShop)
		{
			ItemCtn.gameObject.SetActive(itemInShop != null);
            if (itemInShop != null)
            {
                TitleTf.text = "";
                var mechanics = Config.GetItemMechanicList(itemInShop.Item);
                // All detail rows are hidden first; only rows that receive a mechanic are shown
                // again below.
                foreach (var value in ItemDetails.Values)
                {
                    value.gameObject.SetActive(false);
                }
                if (mechanics.Count > 0)
                {
                    // Mechanics beyond the number of detail rows, or landing on null rows, are
                    // skipped; e.g. 5 mechanics with 3 rows show only the first 3.
                    for (int i = 0; i < mechanics.Count; i++)
                    {
                        if (i < ItemDetails.Values.Length && ItemDetails.Values[i] != null)
                        {
                            ItemDetails.Values[i].SetData(mechanics[i].Value, mechanics[i].Mechanic, true, Localize.Font.FontTextBold, Localize.Preset.Default);
                            ItemDetails.Values[i].gameObject.SetActive(true);
                        }
                    }
                }

                var description = Config.MechanicToLocalizedDescription(itemInShop.Item.Mechanic);
                // The description label is hidden when the mechanic has no localized description.
                ItemDetails.DescriptionTf.gameObject.SetActive(description != null);
                if (description != null)
                {
                    Localize.SetTextAndLocalizeFont(ItemDetails.DescriptionTf, description, Localize.Font.FontText);
                }

                ItemDetails.UiItem.SetData(itemInShop.Item);
                Localize.SetTextAndLocalizeFont(ItemDetails.NameTf, itemInShop.Item.GetName(), Localize.Font.FontHeader, Localize.Preset.Shadow);
                Localize.SetTextAndLocalizeFont(ItemDetails.QualityTf, Config.ItemQualityToLocalizedString(itemInShop.Item.ItemQuality), Localize.Font.FontHeader);
                ItemDetails.QualityTf.color = MechanicVisuals.GetItemFgColor(itemInShop.Item.ItemQuality);

                outOfResourcesReason = DialogOutOfResources.Reason.BuyItem;
            }
		}

		protected void SetDataMapPack(RefreshingShopMapPack mapPack)
		{
			MapPackCtn.gameObject.SetActive(mapPack != null);
            if (mapPack != null)
            {
                Localize.SetTermAndLocalizeFont(TitleTf, "MapPack", Localize.Font.FontHeader, Localize.Preset.Shadow);
                UiMapPack.SetData(mapPack.MapPackConfig);
                Localize.SetTextAndLocalizeFont(MapPackTextTf, mapPack.MapPackConfig.GetName(), Localize.Font.FontHeader, Localize.Preset.Shadow);
                MapPackTextTf.color = MechanicVisuals.GetItemFgColor(mapPack.MapPackConfig.ItemQuality);
                outOfResourcesReason = DialogOutOfResources.Reason.BuyMapPack;
            }
		}

		protected void SetDataConsumeable(Mechanic? consumeable)
		{
			// The amount shown comes from the consumable's shop config, not from the caller.
			ConsumeableCtn.gameObject.SetActive(consumeable != null);
            if (consumeable.HasValue)
            {
				Localize.SetTextAndLocalizeFont(TitleTf, Config.MechanicToLocalizedString(consumeable.Value), Localize.Font.FontHeader, Localize.Preset.Shadow);
				var config = Config.GetShopConsumeableConfig(consumeable.Value);
				UiConsumeable.SetData(consumeable.Value, config.Amount);
				Localize.SetTextAndLocalizeFont(ConsumeableAmountTf, Config.MechanicAndAmountToStringWithName(consumeable.Value, config.Amount), Localize.Font.FontHeader, Localize.Preset.Shadow);
                Localize.SetTextAndLocalizeFont(ConsumeableTextTf, Config.MechanicToLocalizedDescription(consumeable.Value), Localize.Font.FontText, Localize.Preset.Default);
            }
        }

		protected void SetDataRefreshShop(bool refreshShop)
		{
			RefreshShopCtn.gameObject.SetActive(refreshShop);
			if(refreshShop)
			{
				Localize.SetTermAndLocalizeFont(TitleTf, "RefreshItems", Localize.Font.FontHeader, Localize.Preset.Shadow);
			}

			// The checkbox mirrors the saved flag even when the refresh section is hidden.
			RefreshDoNotCheckAgainCbx.Checked = SaveGameProvider.SaveGame.ShopRefreshDoNotAskAgain;
        }

		protected override async Task<bool> show(CancellationToken ct)
		{
			// The header state is saved and forced to Default while the dialog waits; the finally
			// block restores it even on cancellation or error.
			UiHeader.StateAndFlags headerState = RuntimeDataProvider.Data.UiHeader.GetState();
			RuntimeDataProvider.Data.UiHeader.SetState(UiHeader.State.Default, true, true);

			try
			{
				// Setup button press cancel when dialog got closed from the side
				using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
				{
					var ct2 = linkedCts.Token;
					var tasks = new System.Collections.Generic.List<Task>();
					var yesButtonTask = Helpers.UtilsAsync.PressButton(ct2, ButtonYes);
					tasks.Add(yesButtonTask);
					var noBttonTask = Helpers.UtilsAsync.PressButton(ct2, ButtonNo);
					tasks.Add(noBttonTask);
					var backTask = Helpers.UtilsAsync.PressBack(ct2);
					tasks.Add(backTask);

					// WhenAny hands back whichever press finishes first; awaiting that task
					// rethrows its exception or cancellation.
					var finishedTask = await Helpers.UtilsAsync.WhenAny(tasks);
					await finishedTask;

					// Cancelling the linked source stops the two waits still pending; the outer ct
					// is not cancelled by this, which is why the follow-up dialogs below use ct
					// rather than ct2.
					linkedCts.Cancel();

					if (finishedTask == yesButtonTask)
					{
						// Only gem and coin shortfalls open a follow-up dialog; for any other
						// resource a shortfall simply gives false.
						if (!SaveGameProvider.SaveGame.HasResource(cost))
						{
							if (cost.Resource == Resource.Gem)
							{
								await Main.Instance.OutOfGemsDialog(ct, SaveGameProvider.SaveGame.CalcMissingResourceRounded(Resource.Gem, cost.Amount, Resource.Gem));
							}
							else if (cost.Resource == Resource.Coin)
							{
								// The bundle's only nonzero amount is the coin cost, tagged with
								// the reason set by the item or map pack section.
								await Main.Instance.OutOfResourcesDialog(ct, new ResourceBundle(0, cost.Amount, 0, 0, 0, 0, 0), outOfResourcesReason);
							}
						}
						// The balance is checked again after any follow-up dialog, so the answer
						// reflects what the player holds once it closes; this method deducts
						// nothing.
						return SaveGameProvider.SaveGame.HasResource(cost);
					}

					// No and back both end here with false.
					return false;
				}
			}
			finally {
				RuntimeDataProvider.Data.UiHeader.SetState(headerState);
			}
        }

		public override bool OnPointerClick(GameObject target)
		{
			bool res = false;
			// Clicks outside this dialog's hierarchy are left unhandled and return false.
			if (target.transform.IsChildOf(transform))
			{
				if (target.name == "DoNotAskAgainBtn")
				{
					// The flag is flipped and persisted at once, so the choice is stored even if
					// the dialog is then cancelled.
					SaveGameProvider.SaveGame.ShopRefreshDoNotAskAgain = !SaveGameProvider.SaveGame.ShopRefreshDoNotAskAgain;
					SaveGameProvider.Persist();
					// The checkbox is found under the clicked object, including inactive children,
					// and set from the saved value.
					target.GetComponentInChildren<UiCheckbox>(true).Checked = SaveGameProvider.SaveGame.ShopRefreshDoNotAskAgain;
					res = true;
				}
			}
			return res;
		}
    }
}
