/*
 * Spawns snowing clouds at random points in a Width by Height box centred on this object when its
 * 2D trigger is entered, and enables the freeze trigger. On exit it disables the freeze trigger
 * and destroys every cloud, so the next entry builds a fresh random set. A null clouds list means
 * that no clouds currently exist.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.Rendering.Universal;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
	public class CloudAreaInLevel : MonoBehaviour, ITrigger2DReceiver
	{
		public GameObject BikeProximityTrigger;
		public GameObject FreezeTrigger;

		public float Width = 2f;
		public float Height = 2f;
		public float BikeDetectionDistanceX = 40f;
		public float BikeDetectionDistanceY = 20f;

		protected List<CloudInLevel> clouds;

		void createCloudsIfNecessary()
		{
			if (clouds == null)
			{
				var prefabs = new List<GameObject>();
				prefabs.Add(Resources.Load<GameObject>("Prefabs/Cloud1"));

				clouds = new List<CloudInLevel>();

				// The loop runs ceil(area / 50) times, so any positive area gives at least one
				// cloud: the default 2 by 2 area gives 4 / 50 = 0.08, so one cloud, and 20 by 10
				// gives 4.
				for (int i = 0; i < (int)(Width * Height) / 50f; i++)
				{
					instantiateRandomCloud(prefabs);
				}
			}
		}

		void destroyClouds()
		{
			if (clouds != null)
			{
				// Walking backwards keeps RemoveAt from shifting entries that have not been
				// visited yet.
				for (int i = clouds.Count-1; i >= 0; i--)
				{
					Destroy(clouds[i].gameObject);
					clouds.RemoveAt(i);
				}
				clouds = null;
			}
		}

		protected void instantiateRandomCloud(List<GameObject> prefabs)
		{
			var prefab = Utils.PickRandomFrom<GameObject>(prefabs);

			// The clone is created inactive, then activated only after it has been scaled and
			// listed.
			prefab.SetActive(false);

			var posX = Random.Range(transform.position.x - Width / 2, transform.position.x + Width / 2);
			var posY = Random.Range(transform.position.y - Height / 2, transform.position.y + Height / 2);
			var posZ = transform.position.z + Random.Range(-1.5f, 1.5f);

			var cloudGO = Instantiate(prefab, new Vector3(posX, posY, posZ), Quaternion.identity, transform);
			var scale = Random.Range(2f, 4f);
			cloudGO.transform.localScale = new Vector3(scale, scale, 1f);

			var cloud = cloudGO.GetComponent<CloudInLevel>();

			clouds.Add(cloud);

			cloudGO.SetActive(true);

			// Called after SetActive(true), so the cloud's Awake has already run.
			cloud.InitAfterAwake(isSnowing: true);
		}

		public void OnCustomTriggerEnter2D(Trigger2D trigger, Collider2D other)
		{
			createCloudsIfNecessary();
			FreezeTrigger.SetActive(true);
		}

		public void OnCustomTriggerExit2D(Trigger2D trigger, Collider2D other)
		{
			FreezeTrigger.SetActive(false);
			destroyClouds();
		}

		public void OnCustomTriggerStay2D(Trigger2D trigger, Collider2D other)
		{
			
		}
	}
}
