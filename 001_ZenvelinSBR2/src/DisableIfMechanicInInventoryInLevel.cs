using UnityEngine;

namespace Zenvelin.SBR2
{
	// If there a mechanic (e.g. a bma key) in the inventory then disable this object.
	// Used for pickups.
	public class DisableIfMechanicInInventoryInLevel : MonoBehaviour
	{
		public SaveGameProvider SaveGameProvider;
		public Mechanic Mechanic;

		/// <summary>
		/// Checked once on Awake; a mechanic gained afterwards does not hide this object.
		/// </summary>
		private void Awake()
		{
			if (SaveGameProvider.SaveGame.Inventory.IsMechanicInSlots(Mechanic))
			{
				this.gameObject.SetActive(false);
			}
		}

	}
}
