/*
 * Explains why a purchase is blocked, shows the missing resources and their gem price, and offers
 * to cover the gap with gems. Spawn loads the scene, SetData stores the required bundle and fills
 * the texts, and show first runs the yes/no wait from DialogModalYesNo. On Yes it first opens the
 * out-of-gems dialog if the gems fall short, then tries the top-up, and persists and uploads the
 * save game when the top-up worked. The result is checked against the save game afterwards, so No
 * still answers true if the resources happen to be there.
 */
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine.SceneManagement;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Shows which resources are missing for a purchase and offers to top them up with gems
    /// (chaining to the out-of-gems dialog if those are short, too). Answers true if the player
    /// now holds all the required resources.
    /// </summary>
    public class DialogOutOfResources : DialogModalYesNo
    {
        public enum Reason
        {
            Unknown,
            BuyItem,
            BuyMapPack
        }

        public SaveGameProvider SaveGameProvider;

        public TextMeshProUGUI ReasonTf;
        public TextMeshProUGUI MissingTf;
        public TextMeshProUGUI CostTf;

        /// <summary>
        /// Kept from SetData so that show can check and top up the same bundle after the answer.
        /// </summary>
        protected ResourceBundle requiredResources;

        public static async Task<bool> Spawn(CancellationToken ct, ResourceBundle requiredResources, Reason reason)
        {
            var dialog = await UtilsAsync.LoadScene<DialogOutOfResources>(nameof(DialogOutOfResources), LoadSceneMode.Additive, ct);
            dialog.SetData(requiredResources, reason);
            return await dialog.showAfterLoad(ct);
        }

        protected void SetData(ResourceBundle requiredResources, Reason reason)
        {
            this.requiredResources = requiredResources;
            var saveGame = SaveGameProvider.SaveGame;

            // Terms "OutOfResourcesUnknown", "OutOfResourcesBuyItem", "OutOfResourcesBuyMapPack".
            Localize.SetTermAndLocalizeFont(ReasonTf, "OutOfResources" + reason, Localize.Font.FontText);
            Localize.SetTextAndLocalizeFont(MissingTf, saveGame.CalcMissingResources(requiredResources).ToStringWithIcons("  "), Localize.Font.FontHeader, Localize.Preset.Shadow);
            int gemsNeeded = saveGame.CalcResourcesNeededToTopUp(requiredResources);
            Localize.SetTextAndLocalizeFont(CostTf, Config.ResourceAndAmountToStringWithIcon(Resource.Gem, gemsNeeded), Localize.Font.FontHeader, Localize.Preset.Shadow);
            // The price turns red when the player cannot pay it with the gems held now.
            CostTf.color = saveGame.HasResource(Resource.Gem, gemsNeeded) ? Config.ColorWhiteText : Config.ColorWhiteTextRed;
        }

        protected override async Task<bool> show(CancellationToken ct)
        {
            var saveGame = SaveGameProvider.SaveGame;
            if (await base.show(ct))
            {
                if (!saveGame.CanTopUpResources(requiredResources))
                {
                    // Example: the top-up costs 30 gems and the player holds 12, so the
                    // out-of-gems dialog is asked for 18.
                    int missingGems = saveGame.CalcResourcesNeededToTopUp(requiredResources) - saveGame.GetResource(Resource.Gem);
                    await Main.Instance.OutOfGemsDialog(ct, missingGems);
                }
                // The top-up is tried again after the gem dialog and can still fail. In that case
                // nothing is persisted or uploaded.
                if (saveGame.TopUpResources(requiredResources))
                {
                    SaveGameProvider.Persist();
                    SaveGameProvider.Upload("Resources topped up with gems");
                }
            }
            return saveGame.HasResources(requiredResources);
        }
    }
}
