/*
 * Pushes bikes and rigidbodies that enter ForceTrigger. One-shot impulses and torques are applied
 * on entry, and a continuous force and torque are applied while they stay. Enter tracks the bike
 * and any body named BallInLevel, and Stay pushes whatever is tracked. Exit and ResetState drop
 * what is tracked. BikeOnlyIfGliding limits pushes on the bike to times when it glides, and
 * nothing is applied while the game is paused.
 */
using Zenvelin.Helpers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Zenvelin.SBR2
{
    public class ForceInLevel : MonoBehaviour, ITrigger2DReceiver
    {
		public bool BikeOnlyIfGliding;

		[Header("Linear Force")]
		[Range(0f, 360f)]
		public float ForceAngle;
		public float Force;
		[Range(0f, 360f)]
		public float ImpulseAngle;
		public float Impulse;

		[Header("Rotation Force")]
		public float RotationForce;
		public float RotationImpulse;

		public Trigger2D ForceTrigger;

		protected Bike bike;
		protected List<Rigidbody2D> bodies = new List<Rigidbody2D>();
		/// <summary>
		/// A bike has several colliders, so this counts how many are inside. The bike is forgotten
		/// only when the last one leaves.
		/// </summary>
		private int bikeColliders;
		private float lastStayTime = -1f;
		protected Game game;

		public void OnCustomTriggerEnter2D(Trigger2D trigger, Collider2D other)
		{
			if (trigger == ForceTrigger)
			{
				// Only a bike entry sets bike; other entries leave it as it is.
				Bike enteringBike = null;
				if (other.GetComponentInParent<BikeAndCharacter>() != null)
					enteringBike = other.GetComponentInParent<BikeAndCharacter>().Bike;
				if (enteringBike != null)
				{
					bike = enteringBike;
					bikeColliders++;
				}

				// Looked up on every entry. Stay checks it for null, so no continuous force is
				// applied before the first entry.
				game = Zenvelin.Helpers.Utils.FindObjectWithTag<Game>("game");

				Rigidbody2D otherBody = null;
				if(enteringBike == null)
				{
					// Only bodies whose name contains BallInLevel are tracked for the continuous
					// force. The entry impulse below still hits any non-bike rigidbody.
					otherBody = other.GetComponent<Rigidbody2D>();
					if(otherBody != null && otherBody.name.Contains("BallInLevel"))
					{
						bodies.AddIfNotContained(otherBody);
					}
				}

				if (!game.IsPaused)
				{
					bool glidingOk = !BikeOnlyIfGliding || (bike != null && bike.IsGliding);

					// The 0.01 threshold skips zero-valued settings. The * 1f leaves the impulse
					// unchanged.
					if (Mathf.Abs(Impulse) > 0.01f)
					{
						if (enteringBike != null && glidingOk)
							bike.BikeBody.AddForce(VectorFromAngle(ImpulseAngle, Impulse) * 1f, ForceMode2D.Impulse);
						if (otherBody != null)
							otherBody.AddForce(VectorFromAngle(ImpulseAngle, Impulse) * 1f, ForceMode2D.Impulse);
					}

					if (Mathf.Abs(RotationImpulse) > 0.01f)
					{
						if (enteringBike != null && glidingOk)
							bike.BikeBody.AddTorque(RotationImpulse, ForceMode2D.Impulse);
						if (otherBody != null)
							otherBody.AddTorque(RotationImpulse, ForceMode2D.Impulse);
					}
				}
			}
		}

		public void OnCustomTriggerStay2D(Trigger2D trigger, Collider2D other)
		{
			// Stay fires once per collider inside, so lastStayTime limits the push to one per
			// physics step. A bike with three colliders inside is not pushed three times as hard.
			if (trigger == ForceTrigger && game != null && !game.IsPaused && Time.fixedTime != lastStayTime)
			{
				lastStayTime = Time.fixedTime;
				bool glidingOk = !BikeOnlyIfGliding || (bike != null && bike.IsGliding);

				if (Mathf.Abs(Force) > 0.01f)
				{
					if (bike != null && glidingOk)
						bike.BikeBody.AddForce(VectorFromAngle(ForceAngle, Force), ForceMode2D.Force);
					for (int i = 0; i < bodies.Count; i++)
					{
						var body = bodies[i];
						if (body != null)
							body.AddForce(VectorFromAngle(ForceAngle, Force), ForceMode2D.Force);
					}
				}

				if (Mathf.Abs(RotationForce) > 0.01f)
				{
					if (bike != null && glidingOk)
						bike.BikeBody.AddTorque(RotationForce, ForceMode2D.Force);
					for (int i = 0; i < bodies.Count; i++)
					{
						var body = bodies[i];
						if (body != null)
							body.AddTorque(RotationForce, ForceMode2D.Force);
					}
				}
			}
		}

        public void ResetState(bool restartFromBeginning)
        {
			// Tracked bodies and the bike are also cleared here.
			bike = null;
			bikeColliders = 0;
			bodies.Clear();
        }

        /// <summary>
        /// Zero degrees points along +x and 90 along +y. For example, angle 90 with magnitude 10
        /// gives roughly (0, 10).
        /// </summary>
        public static Vector2 VectorFromAngle(float angleInDeg, float magnitude)
		{
			var angleInRad = angleInDeg * Mathf.Deg2Rad;
			return new Vector2(Mathf.Cos(angleInRad), Mathf.Sin(angleInRad)) * magnitude;
		}

        public void OnCustomTriggerExit2D(Trigger2D trigger, Collider2D other)
        {
			if (trigger == ForceTrigger)
			{
				if (other.GetComponentInParent<BikeAndCharacter>() != null)
				{
					// Clamping at zero keeps extra exits from driving the count negative.
					if (--bikeColliders <= 0)
					{
						bikeColliders = 0;
						bike = null;
					}
				}
				else
				{
					var otherBody = other.GetComponent<Rigidbody2D>();
					if (otherBody != null)
						bodies.Remove(otherBody);
				}
			}
        }
    }
}
