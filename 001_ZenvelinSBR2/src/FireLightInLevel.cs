/*
 * Makes a child Light flicker like fire by running through random segments. Each segment picks a
 * target range, intensity and palette colour plus a random length, and Update blends toward them
 * over time. When a segment ends, ChangeColor turns the targets into start values, picks new
 * targets and moves the light within a box. Awake disables the component if no child Light exists.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
    public class FireLightInLevel : MonoBehaviour
    {
		[Header("Time")]
		public float TimeMin = 0.25f;
		public float TimeMax = 2.0f;

		[Header("Size")]
		public bool ChangeSize = true;
		public float SizeMin = 0.25f;
		public float SizeMax = 2.0f;

		[Header("Intensity")]
		public bool ChangeIntensity = true;
		public float IntensityVarianceMin = -0.5f;
		public float IntensityVarianceMax = 0.5f;

		[Header("Move")]
		public bool MoveLight = true;
		public Vector3 movePosition;
		public Vector3 moveArea = Vector3.one;

		[Header("Color")]
		public Color[] colors;

		private Light pointLight;
		private float lerpTime;
		private float timer;
		private int currentColor = 0;
		private int nextColor = 0;
		private float currentSize;
		private float nextSize;
		private float initialIntensity;
		private float currentIntensity;
		private float nextIntensity;
		private float progress;

		protected Light Light
		{
			get
			{
				if (pointLight == null)
					pointLight = GetComponentInChildren<Light>(true);
				return pointLight;
			}
		}

		private Vector3 initialPosition;

		/// <summary>
		/// Records where the light starts and how bright it is, because every later move and
		/// intensity target is measured from these two values.
		/// </summary>
		private void Awake()
		{
			if (Light != null)
			{
				initialPosition = Light.transform.position;
				initialIntensity = Light.intensity;
			}
			else
			{
				enabled = false;
			}
		}

		private void Start()
		{
			if (Light != null)
			{
                // Seeds targets that the ChangeColor call below turns into start values, so the
                // first segment grows the range from SizeMin and starts from the light's own
                // intensity.
                nextSize = SizeMin;
                nextIntensity = initialIntensity;
				ChangeColor();
			}
		}

		private void Update()
		{
			// Fraction of the segment elapsed. For example, lerpTime 1.5 with 0.75 s passed gives
			// 0.5, so range, intensity and colour sit halfway. Lerp clamps at 1, so values hold at
			// their targets.
			progress = (Time.time - timer) / lerpTime;

			if (colors.Length > 1)
				Light.color = Color.Lerp(colors[currentColor], colors[nextColor], progress);

			if (ChangeSize)
				Light.range = Mathf.Lerp(currentSize, nextSize, progress);

            if(ChangeIntensity)
                Light.intensity = Mathf.Lerp(currentIntensity, nextIntensity, progress);

			if (progress > 1.0f)
				ChangeColor();
		}

		private void ChangeColor()
		{
			if (Light != null)
			{
				if (ChangeSize)
				{
					currentSize = nextSize;
					nextSize = Random.Range(SizeMin, SizeMax);
				}

				if (colors.Length > 1)
				{
					currentColor = nextColor;
					// The int overload excludes the upper bound, so the index is 0..Length-1. It
					// can repeat the current colour, which gives a steady segment.
					nextColor = Random.Range(0, colors.Length);
				}

                if (ChangeIntensity)
                {
                    currentIntensity = nextIntensity;
                    // With intensity 2 and the default variance the target lands in 1.5..2.5. It
                    // is always relative to the Awake value, so it does not drift.
                    nextIntensity = initialIntensity + Random.Range(IntensityVarianceMin, IntensityVarianceMax);
                }

                if (MoveLight)
				{
                    // Jumps rather than blends. A moveArea of (2,0,0) puts x anywhere within ±1 of
                    // initialPosition + movePosition.
                    Light.transform.position = new Vector3(
						x: Random.Range(-moveArea.x / 2.0f, moveArea.x / 2.0f),
						y: Random.Range(-moveArea.y / 2.0f, moveArea.y / 2.0f),
						z: Random.Range(-moveArea.z / 2.0f, moveArea.z / 2.0f))
						+ initialPosition
						+ movePosition;
				}

				lerpTime = Random.Range(TimeMin, TimeMax);
				timer = Time.time;
			}
		}
	}
}
