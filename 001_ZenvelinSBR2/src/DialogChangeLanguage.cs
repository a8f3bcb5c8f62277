/*
 * Builds a language picker in an additively loaded dialog scene and reports whether a language was
 * picked. Spawn loads the scene, SetData clones one button per available language, and the modal
 * base then waits for an answer. OnPointerClick maps a clicked object back to its language through
 * the languageButtons dictionary. A picked language is applied to the localization manager and to
 * the save game, persisted, and ends the dialog with true.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenvelin.Helpers;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// Lists the available languages as buttons (copies of LanguageBtnTemplate named
    /// "Btn Language &lt;language&gt;"). Choosing one switches the localization and the save game's
    /// language and answers true; Back or ButtonClose answer false.
    /// </summary>
    public class DialogChangeLanguage : DialogModal<bool>
    {
        public SaveGameProvider SaveGameProvider;
        public Button LanguageBtnTemplate;
        public Button ButtonClose;

        /// <summary>
        /// Filled by SetData and read by OnPointerClick. The keys are the clones' GameObjects, so a
        /// click on any other object falls through to the close check.
        /// </summary>
        protected Dictionary<GameObject, string> languageButtons = new Dictionary<GameObject, string>();

        public static async Task<bool> Spawn(CancellationToken ct)
        {
            // SetData has to run between loading and showAfterLoad, so the buttons already exist
            // when the dialog opens and takes input.
            var dialog = await UtilsAsync.LoadScene<DialogChangeLanguage>(nameof(DialogChangeLanguage), LoadSceneMode.Additive, ct);
            dialog.SetData();
            return await dialog.showAfterLoad(ct);
        }

        protected void SetData()
        {
            // The template only serves as the source for the clones and stays hidden, so it never
            // acts as a language button itself.
            LanguageBtnTemplate.gameObject.SetActive(false);
            foreach (var language in LocalizationManager.GetAllLanguages())
            {
                var button = Instantiate(LanguageBtnTemplate, LanguageBtnTemplate.transform.parent);
                button.name = "Btn Language " + language;
                button.gameObject.SetActive(true);
                var label = button.GetComponentInChildren<TextMeshProUGUI>(true);
                if (label != null)
                {
                    label.text = language;
                    // Only the button of the language that is active now is yellow. All the other
                    // buttons are white.
                    label.color = language == LocalizationManager.CurrentLanguage ? Config.ColorYellowText : Config.ColorWhiteText;
                }
                languageButtons[button.gameObject] = language;
            }
        }

        public override bool OnPointerClick(GameObject target)
        {
            string language;
            if (languageButtons.TryGetValue(target, out language))
            {
                LocalizationManager.CurrentLanguage = language;
                // The choice is also written to the save game, and Persist stores it right away,
                // before the dialog closes.
                SaveGameProvider.SaveGame.Language = language;
                SaveGameProvider.Persist();
                setAnswer(true);
                return true;
            }
            if (target == ButtonClose.gameObject)
            {
                setAnswer(false);
                return true;
            }
            // False reports that this dialog did not handle the click.
            return false;
        }

        public override bool OnKeyDown(KeyCode key)
        {
            if (UtilsInput.BackPressed())
            {
                setAnswer(false);
                return true;
            }
            return false;
        }
    }
}
