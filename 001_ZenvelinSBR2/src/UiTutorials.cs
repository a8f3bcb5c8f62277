/*
 * Registry of tutorial step overlays, each a GameObject carrying an IUiTutorial that is matched by
 * tutorial and step. ShowTutorialStep records the step as current, localizes its tooltip and shows
 * the overlay. When the player completes the step, saveCompleted marks the whole tutorial done in
 * the save once the last step is reached or the save no longer needs it, and then the caller's
 * callback runs. ShowTutorialStepAsync wraps this in a wait that ends on completion or
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using System.Collections.Concurrent;
using UnityEngine.Playables;
using Zenvelin.Helpers;
using Zenvelin.Helpers.DoTween;
using Zenvelin.InputSystem;

namespace Zenvelin.SBR2
{
	public class UiTutorials : MonoBehaviour
	{
		public SaveGameProvider SaveGameProvider;
		public RuntimeDataProvider RuntimeDataProvider;

		public List<GameObject> Tutorials;

		[NonSerialized]
		public Dictionary<SaveGame.Tutorial, int> CurrentOrCompletedTutorials = new Dictionary<SaveGame.Tutorial, int>();

		public IUiTutorial GetTutorial(SaveGame.Tutorial tutorial, int step)
		{
			// Returns null when no overlay matches; every entry in Tutorials must carry an
			// IUiTutorial.
			return Tutorials.FirstOrDefault(t => t.GetComponent<IUiTutorial>().IsTutorial(tutorial, step))?.GetComponent<IUiTutorial>();
		}

		/// <summary>
		/// If there is no tutorial step for the given parameters then NO TUTORIAL IS DISPLAYED.<br />
		/// An additional overlay may be displayed by an external caller to indicate the absence of the
		/// tutorial overlay.
		/// </summary>
		public IUiTutorial ShowTutorialStep(SaveGame.Tutorial tutorial, int step = 1, Action<SaveGame.Tutorial> onComplete = null, RectTransform[] encapsulationTargets = null, params string[] tooltipTextParameters)
		{
			var tut = GetTutorial(tutorial, step);

			if(tut != null)
			{
				CurrentOrCompletedTutorials.AddOrUpdate(tutorial, step);

				// The term key joins the enum name and the step, so a tutorial named A at step 2
				// looks up TutorialToolTipA2.
				var text = Localize.Term("TutorialToolTip" + tutorial.ToString() + step, tooltipTextParameters);
				tut.Show(text,
						(t) => {
							saveCompleted(tutorial, step);
							onComplete?.Invoke(tutorial);
						}, encapsulationTargets);

				return tut;
			}

			return null;
		}

		public bool IsAtStep(SaveGame.Tutorial tutorial, int step)
		{
			// A tutorial that was never shown reads as -1, so it matches no real step.
			return step == CurrentOrCompletedTutorials.GetOrDefault(tutorial, -1);
		}

		public bool IsAtLastStep(SaveGame.Tutorial tutorial)
		{
			return IsAtStep(tutorial, GetLastStep(tutorial));
		}

		public async Task<IUiTutorial> ShowTutorialStepAsync(CancellationToken ct, SaveGame.Tutorial tutorial, int step = 1, RectTransform[] encapsulationTargets = null, params string[] tooltipTextParameters)
		{
			bool stepCompleted = false;
			var si = ShowTutorialStep(tutorial, step, (t) => stepCompleted = true, encapsulationTargets, tooltipTextParameters);

			// A null overlay skips the loop and returns null at once; otherwise the loop yields
			// between checks until the completion callback sets the flag.
			while(!stepCompleted && si != null)
			{
				if (ct.IsCancellationRequested)
				{
					// Cancelling only stops the wait; the overlay stays shown.
					return null;
				}

				await Task.Yield();
			}

			return si;
		}

		protected void saveCompleted(SaveGame.Tutorial tutorial, int step)
		{
			if (SaveGameProvider.SaveGame.IsTutorialCompleted(tutorial))
				return;
			
			// The save is completed when this step is the last one or when the save reports that
			// the tutorial no longer needs showing. For example, with steps 1 to 3, finishing step
			// 3 completes the tutorial, while finishing step 2 does so only in the second case.
			if (Tutorials.FirstOrDefault(t => t.GetComponent<IUiTutorial>().IsTutorial(tutorial, step)).GetComponent<IUiTutorial>().GetTutorialStep() == GetLastStep(tutorial) || !SaveGameProvider.SaveGame.NeedsToShowTutorial(tutorial))
			{
				if (!SaveGameProvider.SaveGame.IsTutorialCompleted(tutorial))
				{
					SaveGameProvider.SaveGame.CompleteTutorial(tutorial);
					SaveGameProvider.Persist();
				}
			}
		}

		public int GetLastStep(SaveGame.Tutorial tutorial)
		{
			// Overlays for other tutorials count as -1, so a tutorial with no overlays yields -1.
			return Tutorials.Select(t => t.GetComponent<IUiTutorial>()).Max((t) => t.GetTutorial() == tutorial ? t.GetTutorialStep() : -1);
		}
	}
}
