/*
 * Runs a one-shot explosion when its 2D trigger is entered: both explosion components activate,
 * the particles play and the sprites hide. The exploded flag blocks repeats until Reset or a
 * rewind clears it. Rewind snapshots store only the active state and the exploded flag, and the
 * sprite visibility is derived from that flag.
 */
using UnityEngine;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
	public class ExplosionInLevel : MonoBehaviour, IRewindable, ITrigger2DReceiver
	{
		[Tooltip("Whenever Reset() is called the gameObject active state will be reset to this value.")]
		public bool ActivateOnReset = true;

		[Space(10)]
		public SingleExplosion Explosion;
		public SingleExplosion ExplosionForBike;
		public ParticleSystem ExplosionParticles;
		public GameObject Sprites;

		protected bool exploded = false;

		protected void explode()
		{
			if (!exploded)
			{
				Explosion.Activate();
				ExplosionForBike.Activate();
				ExplosionParticles.Play();
				Sprites.SetActive(false);

				exploded = true;
			}
		}

		public void Reset()
		{
			// The object is not forced on here: ActivateOnReset set to false keeps it hidden after
			// a reset.
			gameObject.SetActive(ActivateOnReset);
			Sprites.SetActive(true);
			exploded = false;
		}

		public void RewindSetState(object state)
		{
			// Expects a record produced by RewindGetState.
			var data = state as RewindableExplosionInLevelRecord;
			this.gameObject.SetActive(data.IsActive);
			this.exploded = data.Exploded;

			Sprites.SetActive(!exploded);
		}

		public object RewindGetState()
		{
			return new RewindableExplosionInLevelRecord(gameObject.activeSelf, exploded);
		}

		public class RewindableExplosionInLevelRecord
		{
			public bool IsActive;
			public bool Exploded;
			
			public RewindableExplosionInLevelRecord(bool isActive, bool exploded)
			{
				this.IsActive = isActive;
				this.Exploded = exploded;
			}

			public override string ToString()
			{
				return " * RewindablePickupInLevelRecord\n" +
					"    - IsActive: " + IsActive + "\n" +
					"    - Exploded: " + Exploded + "\n";
			}
		}

		public void OnCustomTriggerEnter2D(Trigger2D trigger, Collider2D other)
		{
			explode();
		}

		public void OnCustomTriggerStay2D(Trigger2D trigger, Collider2D other)
		{
			
		}

		public void OnCustomTriggerExit2D(Trigger2D trigger, Collider2D other)
		{
			
		}
	}
}
