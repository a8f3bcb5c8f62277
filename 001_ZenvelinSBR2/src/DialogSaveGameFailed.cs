/*
 * Shows a modal confirm dialog after a failed save-game fetch: Spawn loads its scene additively,
 * fills it in, then awaits the player's answer. The offline flag decides which of the two
 * explanation containers is visible. The error line carries the request's message only when the
 * request is non-null and failed; otherwise it is cleared.
 */
using System;
using Zenvelin.Rewind;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Zenvelin.Helpers.UI;
using Zenvelin.Helpers;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Zenvelin.SBR2.server;
using Zenvelin.SBR2.client;
using System.Threading.Tasks;
using System.Threading;

namespace Zenvelin.SBR2
{
    public class DialogSaveGameFailed : DialogModalConfirm
	{
		public GameObject UpgradeNeededCtn;
		public GameObject OfflineCtn;
		public TextMeshProUGUI ErrorTf;

        public static async Task<bool> Spawn(CancellationToken ct, bool isOffline, SaveGameGetRequest request)
		{
			var dialog = await Helpers.UtilsAsync.LoadScene<DialogSaveGameFailed>(nameof(DialogSaveGameFailed), LoadSceneMode.Additive, ct);
			// Data is set before showing, so the dialog appears already filled.
			dialog.SetData(isOffline, request);
			return await dialog.showAfterLoad(ct);
        }

		protected void SetData(bool isOffline, SaveGameGetRequest request)
		{
			UpgradeNeededCtn.SetActive(!isOffline);
			OfflineCtn.SetActive(isOffline);

			if(request != null && !request.IsSuccess())
			{
				ErrorTf.text = "Error message: " + request.GetErrorMessage();
			}
			else
			{
				ErrorTf.text = "";
			}
        }
	}
}
