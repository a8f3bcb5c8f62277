/*
 * Sets a build label in Awake from a fixed prefix plus Config.GetVersionHash, and on each enable
 * stays active only when the save's ShowBuildInfo is set and the runtime data is absent or allows
 * debug HUDs.
 */
using TMPro;
using UnityEngine;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
	public class UiBuildInfo : MonoBehaviour
	{
		public SaveGameProvider SaveGameProvider;
		public RuntimeDataProvider RuntimeDataProvider;

		public TextMeshProUGUI BuildHashTf;

		public void Awake()
		{
			BuildHashTf.text = "version: 1.0.0, " + Config.GetVersionHash();
		}

		public void OnEnable()
		{
			UpdateVisibility();
		}

		public void UpdateVisibility()
		{
			gameObject.SetActive(this.SaveGameProvider.SaveGame.ShowBuildInfo && (RuntimeDataProvider.Data == null || RuntimeDataProvider.Data.ShowDebugHUDs));
		}
	}
}
