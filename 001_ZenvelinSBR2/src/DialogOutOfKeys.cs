using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine.SceneManagement;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// A chest needs a key the player doesn't have: shows the gem price of a key. Yes answers
    /// true (the caller exchanges gems for the keys), No/Back false.
    /// </summary>
    public class DialogOutOfKeys : DialogModalYesNo
    {
        public TextMeshProUGUI PriceTf;

        public static async Task<bool> Spawn(CancellationToken ct, int gemsPerKey)
        {
            var dialog = await UtilsAsync.LoadScene<DialogOutOfKeys>(nameof(DialogOutOfKeys), LoadSceneMode.Additive, ct);
            dialog.SetData(gemsPerKey);
            return await dialog.showAfterLoad(ct);
        }

        protected void SetData(int gemsPerKey)
        {
            Localize.SetTextAndLocalizeFont(PriceTf, Config.ResourceAndAmountToStringWithIcon(Resource.Key, 1) + " = " + Config.ResourceAndAmountToStringWithIcon(Resource.Gem, gemsPerKey), Localize.Font.FontHeader, Localize.Preset.Shadow);
        }
    }
}
