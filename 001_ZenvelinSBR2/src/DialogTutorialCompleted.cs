/*
 * Shows the tutorial-completed dialog and waits for its Next or Controls button, returning true
 * only for Controls; cancelling the caller's token ends the wait through the linked source.
 */
using System;
using System.Collections.Generic;
using Zenvelin.Rewind;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Zenvelin.Helpers.UI;
using Zenvelin.Helpers;
using System.Threading;
using System.Threading.Tasks;

namespace Zenvelin.SBR2
{
    public class DialogTutorialCompleted : DialogModal<bool>
	{
		public Button ButtonNext;
		public Button ButtonControls;

		public static async Task<bool> Spawn(CancellationToken ct)
		{
			return await DialogModal<bool>.SpawnFromScene<DialogTutorialCompleted>("DialogTutorialCompleted", ct);
        }

		protected override async Task<bool> show(CancellationToken ct)
		{
			using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
			{
				var ct2 = linkedCts.Token;
				var tasks = new System.Collections.Generic.List<Task>();
				var buttonNextTask = Helpers.UtilsAsync.PressButton(ct2, ButtonNext);
				tasks.Add(buttonNextTask);
				var controlsButtonTask = Helpers.UtilsAsync.PressButton(ct2, ButtonControls);
				tasks.Add(controlsButtonTask);

				// Awaiting the first finished press rethrows its exception or cancellation; the
				// linked source is then cancelled so the other button stops waiting.
				var finishedTask = await Helpers.UtilsAsync.WhenAny(tasks);
				await finishedTask;

				linkedCts.Cancel();

                // Pressing Next gives false.
                return finishedTask == controlsButtonTask;
            }
        }
	}
}
