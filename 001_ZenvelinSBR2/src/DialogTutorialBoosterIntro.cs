using System.Threading;
using System.Threading.Tasks;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Introduces the booster before its tutorial step. Confirm answers true, Back false.
    /// </summary>
    public class DialogTutorialBoosterIntro : DialogModalConfirm
    {
        public static async Task<bool> Spawn(CancellationToken ct)
        {
            return await DialogModal<bool>.SpawnFromScene<DialogTutorialBoosterIntro>(nameof(DialogTutorialBoosterIntro), ct);
        }
    }
}
