/*
 * Loads the out-of-gems dialog as an additive scene, fills in the missing gem amount and a gem
 * pack offer, then waits for a yes/no answer. SetData has to run before showAfterLoad, because
 * show reads the offer it sets. On Yes the pack is bought through the shop and the result is
 * whether that purchase succeeded; No, Back or having no offer give false.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine.SceneManagement;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Tells the player how many gems are missing and offers the smallest gem pack that covers
    /// them. Yes buys that pack; the answer is true only if the purchase went through.
    /// </summary>
    public class DialogOutOfGems : DialogModalYesNo
    {
        public SaveGameProvider SaveGameProvider;
        public RuntimeDataProvider RuntimeDataProvider;

        public TextMeshProUGUI MissingTf;
        public TextMeshProUGUI OfferTf;

        /// <summary>
        /// Null when no pack covers the missing gems. In that case the offer text and the Yes
        /// button are hidden, and show returns false without buying.
        /// </summary>
        protected InAppPurchase? offer;

        public static async Task<bool> Spawn(CancellationToken ct, int missingGems)
        {
            var dialog = await UtilsAsync.LoadScene<DialogOutOfGems>(nameof(DialogOutOfGems), LoadSceneMode.Additive, ct);
            dialog.SetData(missingGems);
            return await dialog.showAfterLoad(ct);
        }

        protected void SetData(int missingGems)
        {
            Localize.SetTextAndLocalizeFont(MissingTf, Config.ResourceAndAmountToStringWithIcon(Resource.Gem, missingGems), Localize.Font.FontHeader, Localize.Preset.Shadow);

            offer = null;
            try
            {
                offer = Config.GetPurchaseConfigToCoverMissingAmount(Resource.Gem, missingGems).InAppPurchase;
            }
            catch (Exception e)
            {
                // No pack is big enough: the dialog only informs.
                UnityEngine.Debug.LogWarning(e.Message);
            }

            OfferTf.gameObject.SetActive(offer.HasValue);
            ButtonYes.gameObject.SetActive(offer.HasValue);
            if (offer.HasValue)
            {
                Localize.SetTextAndLocalizeFont(OfferTf, Config.ResourceAndAmountToStringWithIcon(Resource.Gem, Config.InAppPurchases[offer.Value].ValueInGems) + "  " + Config.GetFormattedPrice(offer.Value), Localize.Font.FontText);
            }
        }

        protected override async Task<bool> show(CancellationToken ct)
        {
            // The dialog stays loaded while the purchase runs, because showAfterLoad closes it
            // only after this method returns.
            if (!await base.show(ct) || !offer.HasValue)
                return false;

            var result = await RuntimeDataProvider.Data.Shop.BuyIAP(offer.Value, RuntimeDataProvider.Data.LoadingScreen, SaveGameProvider, ct);
            return result.Success;
        }
    }
}
