using System;
using System.Globalization;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Zenvelin.SBR2
{
    /// <summary>
    /// The game's text lookup over I2's term table, and the setters that put a localized text
    /// with the current language's font and preset into a text field. Arguments fill the
    /// "{0}", "{1}" ... placeholders of a text.
    /// </summary>
    public static class Localize
    {
        public enum Font
        {
            FontHeader,
            FontText,
            FontTextBold
        }

        public enum Preset
        {
            Default,
            Shadow
        }

        /// <summary>
        /// The translation of the term, or the term itself if the table lacks it.
        /// </summary>
        public static string Term(string term, params string[] args)
        {
            string text = LocalizationManager.GetTranslation(term);
            if (string.IsNullOrEmpty(text))
                text = term;
            return Format(text, args);
        }

        public static void SetTermAndLocalizeFont(this TextMeshProUGUI textField, string term, Font font, Preset preset = Preset.Default, params string[] args)
        {
            SetTextAndLocalizeFont(textField, Term(term, args), font, preset);
        }

        public static void SetTextAndLocalizeFont(this TextMeshProUGUI textField, string text, Font font, Preset preset = Preset.Default, params string[] args)
        {
            textField.text = Format(text, args);

            // The font asset for a language is named by the term of the font (e.g. "FontHeader"),
            // its preset material by the asset's name and the preset.
            string fontName = Term(font.ToString());
            var fontAsset = Resources.Load<TMP_FontAsset>("Fonts/" + fontName);
            if (fontAsset != null)
                textField.font = fontAsset;
            var material = Resources.Load<Material>("Fonts/" + fontName + " " + preset);
            if (material != null)
                textField.fontSharedMaterial = material;
        }

        static string Format(string text, string[] args)
        {
            if (args == null || args.Length == 0 || text == null)
                return text;
            try
            {
                return string.Format(CultureInfo.InvariantCulture, text, args);
            }
            catch (FormatException)
            {
                return text;
            }
        }
    }
}
