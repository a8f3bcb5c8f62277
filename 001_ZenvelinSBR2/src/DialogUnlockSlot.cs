/*
 * Asks the player to confirm unlocking a slot and, on Yes, pays for it and records the unlock.
 * SetData looks up the slot's cost config and fills the price and discount labels; show waits for
 * Yes, No or back with the header forced to its Default state. When Config.IsPremium holds, the
 * price is shown and charged in coins converted from the gem cost; otherwise it is in gems. If
 * funds fall short, an out-of-resources or out-of-gems dialog opens, and the purchase goes through
 * only if the balance suffices once it closes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenvelin.Helpers;
using Zenvelin.Helpers.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace Zenvelin.SBR2
{
	public class DialogUnlockSlot : DialogModalYesNo
	{
		public SaveGameProvider SaveGameProvider;
        public RuntimeDataProvider RuntimeDataProvider;

        public TextMeshProUGUI PriceTf;
		public TextMeshProUGUI PercentageOffTf;
		public TextMeshProUGUI RegularPriceTf;

		protected SlotCategory slotCategory;
		/// <summary>
		/// Gem cost from the slot config; when Config.IsPremium holds, it is converted to coins
		/// again on Yes.
		/// </summary>
		protected int costInGems;
		protected UiHeader.StateAndFlags headerState;

        public static async Task<bool> Spawn(CancellationToken ct, SlotCategory slotCategory)
		{
			var dialog = await Helpers.UtilsAsync.LoadScene<DialogUnlockSlot>(nameof(DialogUnlockSlot), LoadSceneMode.Additive, ct);
			dialog.SetData(slotCategory);
			return await dialog.showAfterLoad(ct);
        }

		protected void SetData(SlotCategory slotCategory)
		{
			this.slotCategory = slotCategory;

			Config.ShopSlotConfig config = null;
			// Bike3, Bike4 and Bike5 map to SlotUnlockCosts entries 0, 1 and 2.
			if (slotCategory == SlotCategory.Bike3)
			{
				config = Config.SlotUnlockCosts[0];
			}
			if (slotCategory == SlotCategory.Bike4)
			{
				config = Config.SlotUnlockCosts[1];
			}
			if (slotCategory == SlotCategory.Bike5)
			{
				config = Config.SlotUnlockCosts[2];
			}

			costInGems = config.CostInGems;

			if(Config.IsPremium)
			{
				var costInCoin = Config.ConvertResourceRounded(config.CostInGems, Resource.Gem, Resource.Coin);
                PriceTf.text = Config.ResourceAndAmountToStringWithIcon(Resource.Coin, costInCoin);
			}
			else
			{
				PriceTf.text = Config.ResourceAndAmountToStringWithIcon(Resource.Gem, config.CostInGems);
            }

			// The regular price shown is the gem cost of the last SlotUnlockCosts entry; e.g. a
			// discount of 25 gives the label "-25%".
			bool showDiscount = config.DiscountPercentage > 0;
			RegularPriceTf.gameObject.SetActive(showDiscount);
            PercentageOffTf.gameObject.SetActive(showDiscount);
			if (showDiscount)
			{
				if (Config.IsPremium)
				{
					// When Config.IsPremium holds, the converted regular price is filled in, but
					// both discount labels are hidden again.
					var costInCoin = Config.ConvertResourceRounded(Config.SlotUnlockCosts[Config.SlotUnlockCosts.Count - 1].CostInGems, Resource.Gem, Resource.Coin);
					RegularPriceTf.text = Config.ResourceAndAmountToStringWithIcon(Resource.Coin, costInCoin);
					RegularPriceTf.gameObject.SetActive(false);
					PercentageOffTf.gameObject.SetActive(false);
				}
				else
				{
					RegularPriceTf.text = Config.ResourceAndAmountToStringWithIcon(Resource.Gem, Config.SlotUnlockCosts[Config.SlotUnlockCosts.Count - 1].CostInGems);
				}
				PercentageOffTf.text = "-" + config.DiscountPercentage + "%";
			}
        }

		protected override async Task<bool> show(CancellationToken ct)
		{
			// Saved in a field and restored in the finally block, even when the wait is cancelled
			// or throws.
			headerState = RuntimeDataProvider.Data.UiHeader.GetState();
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

					var finishedTask = await Helpers.UtilsAsync.WhenAny(tasks);
					await finishedTask;

					// Stops the presses still waiting; the follow-up dialogs use the outer ct,
					// which this does not cancel.
					linkedCts.Cancel();

					if (finishedTask == yesButtonTask)
					{
						if (Config.IsPremium)
						{
							var costInCoins = Config.ConvertResourceRounded(costInGems, Resource.Gem, Resource.Coin);
							if (!SaveGameProvider.SaveGame.HasResource(Resource.Coin, costInCoins))
							{
								// Coins are checked again after this dialog, so the unlock uses
								// the balance as it stands when the dialog closes.
								await Main.Instance.OutOfResourcesDialog(ct, new ResourceBundle(new ResourceAmount(Resource.Coin, costInCoins)), DialogOutOfResources.Reason.Unknown);
							}
							if (SaveGameProvider.SaveGame.HasResource(Resource.Coin, costInCoins))
							{
								// Deducts the coins, marks the slot unlocked, persists locally,
								// then uploads with a reason label.
								SaveGameProvider.SaveGame.RemoveResource(Resource.Coin, costInCoins);
								SaveGameProvider.SaveGame.Inventory.SetSlotUnlocked(slotCategory, true);
								SaveGameProvider.Persist();
								SaveGameProvider.Upload("slot unlocked");
								return true;
							}
						}
						else
						{
							if (!SaveGameProvider.SaveGame.HasResource(Resource.Gem, costInGems))
							{
								// e.g. a cost of 50 gems with 30 held passes 20 as the missing
								// amount.
								var missing = costInGems - SaveGameProvider.SaveGame.GetResource(Resource.Gem);
								await Main.Instance.OutOfGemsDialog(ct, missing);
							}
							if (SaveGameProvider.SaveGame.HasResource(Resource.Gem, costInGems))
							{
								SaveGameProvider.SaveGame.RemoveResource(Resource.Gem, costInGems);
								SaveGameProvider.SaveGame.Inventory.SetSlotUnlocked(slotCategory, true);
								SaveGameProvider.Persist();
								SaveGameProvider.Upload("slot unlocked");
								return true;
							}
						}
	                }

					// No, back, or a Yes that still cannot be paid all return false, leaving the
					// save game unchanged.
					return false;
				}
			}
			finally
			{
				RuntimeDataProvider.Data.UiHeader.SetState(headerState);
			}

        }
    }
}
