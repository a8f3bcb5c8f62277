/*
 * Shows the terms-required confirm dialog from its scene and returns the base dialog's answer;
 * show adds nothing beyond the base behavior.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System.Threading.Tasks;
using Zenvelin.Helpers.UI;

namespace Zenvelin.SBR2
{
    public class DialogTermsOfServiceRequired : DialogModalConfirm
	{
		public static async Task<bool> Spawn(CancellationToken ct)
		{
            return await DialogModal<bool>.SpawnFromScene<DialogTermsOfServiceRequired>("DialogTermsOfServiceRequired", ct);
        }

        protected async override Task<bool> show(CancellationToken ct)
        {
            return await base.show(ct);
        }
    }
}
