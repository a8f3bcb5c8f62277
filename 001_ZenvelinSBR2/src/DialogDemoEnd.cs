using System.Threading;
using System.Threading.Tasks;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Tells the player that the demo ends here. Confirm answers true, Back false.
    /// </summary>
    public class DialogDemoEnd : DialogModalConfirm
    {
        public static async Task<bool> Spawn(CancellationToken ct)
        {
            return await DialogModal<bool>.SpawnFromScene<DialogDemoEnd>(nameof(DialogDemoEnd), ct);
        }
    }
}
