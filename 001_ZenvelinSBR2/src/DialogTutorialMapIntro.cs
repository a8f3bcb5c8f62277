using System.Threading;
using System.Threading.Tasks;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Introduces maps before the first map level. Confirm answers true, Back false.
    /// </summary>
    public class DialogTutorialMapIntro : DialogModalConfirm
    {
        public static async Task<bool> Spawn(CancellationToken ct)
        {
            return await DialogModal<bool>.SpawnFromScene<DialogTutorialMapIntro>(nameof(DialogTutorialMapIntro), ct);
        }
    }
}
