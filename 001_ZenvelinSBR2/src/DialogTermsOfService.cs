/*
 * Shows the terms-of-service dialog with one paragraph per legal text line and two toggles for
 * personalized ads and analytics, then returns the Yes/No answer from the base dialog. When
 * Config.IsPremium holds, the ad and analytics paragraphs are dropped and both toggles are hidden.
 * Clicking a toggle flips the matching save-game flag and syncs its checkbox.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.UI;

using Zenvelin.Helpers.UI;
using Zenvelin.Helpers;
using Zenvelin.SBR2.client;

namespace Zenvelin.SBR2
{
	public class DialogTermsOfService : DialogModalYesNo
	{
		public SaveGameProvider SaveGameProvider;

		public UiCheckbox PersonalizedAdsCbx;
		public UiCheckbox AnalyticsCbx;
		public Button PersonalizedAdsBtn;
		public Button AnalyticsBtn;

		public GameObject DemoBanner;

		public static async Task<bool> Spawn(CancellationToken ct)
		{
            return await DialogModal<bool>.SpawnFromScene<DialogTermsOfService>("DialogTermsOfService", ct);
        }

		protected  override async Task<bool> show(CancellationToken ct)
		{
			DemoBanner.SetActive(Config.IsDemo);

			Config.LegalParagraph[] paragraphs;
			if (Config.IsPremium)
			{
				paragraphs = Config.LegalParagraphs.Where(paragraph => !paragraph.Ads && !paragraph.Analytics).ToArray();
				PersonalizedAdsBtn.gameObject.SetActive(false);
				AnalyticsBtn.gameObject.SetActive(false);
			}
			else
			{
				paragraphs = Config.LegalParagraphs;
				PersonalizedAdsBtn.gameObject.SetActive(true);
				AnalyticsBtn.gameObject.SetActive(true);
			}

			// Text lines are filled in hierarchy order; lines beyond the paragraph count are
			// hidden, and paragraphs beyond the line count are not shown.
			var lines = GetComponentsInChildren<UiLegalTextParagraph>(true);
			for (int i = 0; i < lines.Length; i++)
			{
				if(i < paragraphs.Length)
				{
					lines[i].SetData(paragraphs[i].Text, paragraphs[i].ShortText);
					lines[i].gameObject.SetActive(true);
				}
				else
				{
					lines[i].gameObject.SetActive(false);
				}
			}

			// Both checkboxes start from the saved consent values.
			PersonalizedAdsCbx.Checked = SaveGameProvider.SaveGame.PersonalizedAdsEnabled;
			AnalyticsCbx.Checked = SaveGameProvider.SaveGame.AnalyticsEnabled;

			return await base.show(ct);
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (UtilsInput.BackPressed())
            {
				// Hack to have gamepad back button not select the ads toggle.
				if(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<Scrollbar>() != null)
				{
					UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ButtonNo.gameObject);
				}
				// Back is always reported as handled, whether or not the selection moved.
				return true;
            }
            return false;
        }

        public override bool OnPointerClick(GameObject target)
        {
			if (target.transform.IsChildOf(transform))
			{
				// Matched by name substring, so any child whose name contains this text toggles
				// the flag.
				if (target.name.Contains("ToggleAds"))
				{
					// Each click inverts the stored value, and the checkbox is then set from it,
					// keeping the two in step.
					SaveGameProvider.SaveGame.PersonalizedAdsEnabled = !SaveGameProvider.SaveGame.PersonalizedAdsEnabled;
					PersonalizedAdsCbx.Checked = SaveGameProvider.SaveGame.PersonalizedAdsEnabled;
					return true;
				}
				if (target.name.Contains("ToggleAnalytics"))
				{
					SaveGameProvider.SaveGame.AnalyticsEnabled = !SaveGameProvider.SaveGame.AnalyticsEnabled;
					AnalyticsCbx.Checked = SaveGameProvider.SaveGame.AnalyticsEnabled;
					return true;
				}
			}
			return false;
		}
    }
}
