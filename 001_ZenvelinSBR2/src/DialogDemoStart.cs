using System.Threading;
using System.Threading.Tasks;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Shown at the start of the demo until the player confirmed it once (Main loops on false). Confirm answers true, Back false.
    /// </summary>
    public class DialogDemoStart : DialogModalConfirm
    {
        public static async Task<bool> Spawn(CancellationToken ct)
        {
            return await DialogModal<bool>.SpawnFromScene<DialogDemoStart>(nameof(DialogDemoStart), ct);
        }
    }
}
