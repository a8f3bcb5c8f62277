/*
 * Shows a treasure as a closed chest: SetData hides the item object and shows the chest.
 */
using UnityEngine;

namespace Zenvelin.SBR2
{
	public class TreasureItemInLevel : MonoBehaviour
	{
		public GameObject Item;
		public GameObject Chest;
		public SpriteRenderer BgImg, ItemImg;

		public void SetData(RewardBundle reward)
		{
			Item.SetActive(false);
			Chest.SetActive(true);
		}
	}
}
