/*
 * Runs a level's goal banner through Trigger2D callbacks. TearTrigger tears the banner and knocks
 * the bike back. The two glider triggers also tip the goal over when a gliding bike hits it. Any
 * other trigger reports the goal through the delegate set by InitDelegates, once until Reset and
 * only while SetGoalReachLogicActive allows it. Reset undoes the flags, the banner flip, the
 * tip-over tween and the win effect.
 */
using DG.Tweening;
using Zenvelin.Helpers;
using UnityEngine;
using UnityEngine.Events;

namespace Zenvelin.SBR2
{
	public class GoalInLevel : MonoBehaviour, ITrigger2DReceiver
    {
        public delegate void OnGoalReached();
        protected GoalInLevel.OnGoalReached onGoalReached;
		
		public GameObject Banner;
		public Animator BannerAnimator;
		public Trigger2D TearTrigger;
		public Trigger2D DetectGliderTriggerLeft;
		public Trigger2D DetectGliderTriggerRight;
		public GameObject GliderBreaksGoalAnimationRoot;
		public GameObject WinEffect;

		/// <summary>
		/// triggered, torn and broken each latch on first use, so the callback, the tear and the
		/// tip-over happen at most once until Reset.
		/// </summary>
		protected bool triggered;
		protected bool torn;
		protected bool broken;

        protected bool executeGoalReached = true;

        public void InitDelegates(GoalInLevel.OnGoalReached onGoalReached)
		{
			this.onGoalReached = onGoalReached;
        }

        public void Reset()
		{
			triggered = false;
			StopTearing();
			torn = false;
			StopGliderBreaksGoalAnim();
			broken = false;

			SetGoalReachLogicActive(true);

			WinEffect.gameObject.SetActive(false);
		}

		public void ShowWinEffect()
		{
			WinEffect.gameObject.SetActive(true);
		}

		public void SetGoalReachLogicActive(bool active)
		{
			this.executeGoalReached = active;
		}

		public void OnCustomTriggerEnter2D(Trigger2D trigger, Collider2D other)
		{
			if (trigger == TearTrigger)
			{
				if (!torn)
				{
					torn = true;
					var bc = other.GetComponentInParent<BikeAndCharacter>();

					// If it's the player then really hit the tear hard.
					// This is important because otherwise the player can walk away and the tear will
					// take long to fly.
					if (bc != null)
					{
						StartTearing(bc.Bike.VelocityVector.x);

						// The impulse is 500 against the sign of the bike's x velocity. A bike
						// moving right is pushed left, and Mathf.Sign returns 1 for zero.
						bc.Bike.BikeBody.AddForce(new Vector2(500f * Mathf.Sign(bc.Bike.VelocityVector.x) * -1f, 0f), ForceMode2D.Impulse);
                    }
                    else
					{
						// Without a bike there is no speed to read, so the banner tears facing the
						// default direction.
						StartTearing(1f);
					}
				}
			}
			else if(trigger == DetectGliderTriggerLeft || trigger == DetectGliderTriggerRight)
			{
				var bc = other.GetComponentInParent<BikeAndCharacter>();
				if (bc != null && bc.Bike.IsGliding)
				{
					if(!torn)
					{
						torn = true;
						StartTearing(bc.Bike.VelocityVector.x);
					}

					if(!broken)
					{
						broken = true;
						StartGliderBreaksGoalAnim(bc.Bike.VelocityVector.x);

						// Speed bands use the signed x velocity. Below 5, including any leftward
						// speed, gives 500. Above 10 gives 2000, and 5..10 gives 1000.
						float intensity = bc.Bike.VelocityVector.x < 5f
							? 500
							: bc.Bike.VelocityVector.x > 10f
								? 2000
								: 1000;

						bc.Bike.BikeBody.AddForce(new Vector2(intensity * Mathf.Sign(bc.Bike.VelocityVector.x) * -1f, 0f), ForceMode2D.Impulse);
					}
				}
            }
			else
            {
				// Any trigger that is not one of the three above counts as reaching the goal.
				if(!triggered)
				{
					triggered = true;
					if (onGoalReached != null && executeGoalReached)
					{
						onGoalReached();
                    }
				}
            }
        }

        public void OnCustomTriggerExit2D(Trigger2D trigger, Collider2D other)
        {
        }

        public void OnCustomTriggerStay2D(Trigger2D trigger, Collider2D other)
        {
        }

        public void StartTearing(float speedX)
        {
            BannerAnimator.SetBool("IsTorn", true);

            // A leftward hit flips the banner's Y scale so it tears the other way. StopTearing
            // restores it with Abs.
            if (speedX < 0)
                Banner.transform.SetLocalScaleY(-Mathf.Abs(Banner.transform.localScale.y));
        }

		public void StopTearing()
		{
			BannerAnimator.SetBool("IsTorn", false);
            Banner.transform.SetLocalScaleY(Mathf.Abs(Banner.transform.localScale.y));
        }

		public void StartGliderBreaksGoalAnim(float speedX)
		{
			// Faster bikes tip the goal faster. Speed 0 takes 1.2 s, 25 or more takes 0.6 s, and
			// 12.5 takes 0.9 s.
			float duration = Utils.Map(speedX, 0, 25f, 1.2f, 0.6f, clamp: true);
			// Tips 65° toward the direction of travel. A speed that is zero or below tips the
			// other way.
			GliderBreaksGoalAnimationRoot.transform.DOLocalRotate(new Vector3(0f, 0f, -65f * (speedX > 0f ? 1f : -1f)), duration).SetEase(Ease.InOutCubic);
		}

        public void StopGliderBreaksGoalAnim()
		{
			// Kills the tween before zeroing the rotation, so a running tween cannot overwrite the
			// reset.
			GliderBreaksGoalAnimationRoot.transform.DOKill();
			GliderBreaksGoalAnimationRoot.transform.localRotation = Quaternion.identity;
        }
    }
}
