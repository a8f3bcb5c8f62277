/*
 * Starts or stops a cloud's snow particles to match the snowing flag. It calls Play or Stop only
 * when the particle system's current state differs.
 */
using UnityEngine;
using UnityEngine.U2D;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
	public class CloudInLevel : MonoBehaviour
	{
		public ParticleSystem SnowParticles;

		protected bool isSnowing;

		public void InitAfterAwake(bool isSnowing)
		{
			SetIsSnowing(isSnowing);
		}

		public void SetIsSnowing(bool isSnowing)
		{
			this.isSnowing = isSnowing;

			if (isSnowing)
			{
				if (!SnowParticles.isPlaying)
				{
					SnowParticles.Play();
				}
			}
			else
			{
				if (SnowParticles.isPlaying)
				{
					SnowParticles.Stop();
				}
			}
		}
	}
}
