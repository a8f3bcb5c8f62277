/*
 * Shows a checkpoint as lit or unlit in response to a level trigger. A character not yet in game
 * over, or a bike that handles triggers and has not crashed, switches it to On. Any other contact
 * resets it to Off.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Zenvelin.SBR2
{
	public class CheckpointInLevel : MonoBehaviour, ITriggerInLevelReceiver
	{
		public SpawnPoint.TurnBehaviour StartTurnBehaviour;

		[Header("Graphics")]
		public GameObject On;
		public GameObject Off;

		[Header("Refs")]
		public Transform SpawnLocation;

		public void TriggerExecuted(TriggerInLevel triggerInLevel)
		{
			var player = triggerInLevel.Other.GetComponentInParent<CharacterTrigger>();
			var bike = triggerInLevel.Other.GetComponentInParent<Bike>();

			if (player != null && !player.Character.GameOverTriggered)
			{
				triggerCheckpoint();
			}
			else
			{
				if (bike != null &&
					bike.HandleTriggers &&
					!bike.Crashed)
				{
					triggerCheckpoint();
				}
				else
				{
					// This branch is reached by a crashed bike, a character in game over or any
					// unrelated collider.
					Reset();
				}
			}
		}

		protected void triggerCheckpoint()
		{
			// Already-lit checkpoints are skipped, so repeated contacts change nothing; Off is
			// optional, On is not.
			if (!On.activeSelf)
			{
				if (Off != null)
				{
					Off.SetActive(false);
				}
				
				On.SetActive(true);
			}
		}

		public void Reset()
		{
			On.SetActive(false);
			if (Off != null)
			{
				Off.SetActive(true);
			}
		}
	}
}
