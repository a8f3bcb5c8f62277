/*
 * Base for matrix-driven UI panels with optional show and hide sequences. The sequences pause
 * while input is disabled and resume when it returns, but only on objects active in the hierarchy.
 * Disabling the object kills both sequences, cancels any running hide and calls RestoreAndClear on
 * the tween memory list. A hide runs through hideAsync, which passes the overridable hideAnimation
 * to SetActiveAndInputAsync and calls the completion callback only when that call reports
 * completion.
 */
using Zenvelin.Helpers.DoTween;
using Zenvelin.InputSystem;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Zenvelin.SBR2
{
	public class UiBaseForMatrixWithAnimations : UiBaseForMatrix<UiStack>
	{
		public ControllableAnimationSequence ShowAnimationSequence;
		public ControllableAnimationSequence HideAnimationSequence;

		protected DoTweenWithMemoryList tweenWithMemoryList = new DoTweenWithMemoryList();
		/// <summary>
		/// Kept in a field so that cleanUpAnimations, run from OnDisable, can cancel a hide that is
		/// still running; it is null when no hide is pending.
		/// </summary>
		protected CancellationTokenSource hideAnimationCancellatinTokenSource;

		protected void cleanUpAnimations()
		{
			if (ShowAnimationSequence != null)
			{
				ShowAnimationSequence.Kill(true);
			}
			if (HideAnimationSequence != null)
			{
				HideAnimationSequence.Kill(true);
			}
			if (hideAnimationCancellatinTokenSource != null)
			{
				hideAnimationCancellatinTokenSource.Cancel();
			}
			if (tweenWithMemoryList != null)
			{
				tweenWithMemoryList.RestoreAndClear();
			}
		}

		protected virtual async Task hideAnimation(CancellationToken ct)
		{
		}

		public override void OnInputEnabled()
		{
			base.OnInputEnabled();

			if (gameObject.activeInHierarchy)
			{
				if (ShowAnimationSequence != null)
				{
					ShowAnimationSequence.SetPaused(false);
				}

				if (HideAnimationSequence != null)
				{
					HideAnimationSequence.SetPaused(false);
				}
			}
		}

		public override void OnInputDisabled()
		{
			base.OnInputDisabled();

			if (gameObject.activeInHierarchy)
			{
				if (ShowAnimationSequence != null)
				{
					ShowAnimationSequence.SetPaused(true);
				}
				if (HideAnimationSequence != null)
				{
					HideAnimationSequence.SetPaused(true);
				}
			}
		}

		public virtual void OnDisable()
		{
			cleanUpAnimations();
		}

		/// <summary>
		/// This method is async void, so the caller can neither await it nor see its failures;
		/// exceptions are caught here and passed to Main.Instance.HandleException instead.
		/// </summary>
		protected virtual async void hideAsync(Action onComplete)
		{
			hideAnimationCancellatinTokenSource = new CancellationTokenSource();

			try
			{
				await hideAsyncInternal(hideAnimationCancellatinTokenSource.Token, onComplete);
			}
			catch (Exception e)
			{
				Main.Instance.HandleException(e.Message, e.StackTrace, LogType.Exception);
			}
		}

		private async Task hideAsyncInternal(CancellationToken ct, Action onComplete)
		{
			bool completed = await SetActiveAndInputAsync(ct, false, hideAnimation, useCompatibilityTimeout: true);
			if (completed)
			{
				onComplete?.Invoke();
			}

			// The source is released once the hide has finished, whether or not it completed, so a
			// null field again means there is nothing for cleanUpAnimations to cancel.
			hideAnimationCancellatinTokenSource.Dispose();
			hideAnimationCancellatinTokenSource = null;
		}
	}
}
