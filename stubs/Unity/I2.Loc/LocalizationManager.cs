// Stand-in for I2 Localization's LocalizationManager: the current language and translations
// over the term table the game ships (001_ZenvelinSBR2/Resources/Localization.csv, found
// in the folder UnityEngine.Resources reads).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace I2.Loc
{
    public delegate void OnLocalizeCallback();

    public static class LocalizationManager
    {
        public const string TableFileName = "Localization.csv";

        static List<LanguageSourceData> sources;
        static string mCurrentLanguage;

        public static event OnLocalizeCallback OnLocalizeEvent;

        public static List<LanguageSourceData> Sources
        {
            get
            {
                if (sources == null)
                {
                    sources = new List<LanguageSourceData>();
                    var file = FindTableFile();
                    if (file == null) Debug.LogWarning("I2: no " + TableFileName + " found; every term is missing");
                    else
                    {
                        var source = new LanguageSourceData();
                        var error = source.Import_CSV("", File.ReadAllText(file));
                        if (error != "") Debug.LogError("I2: " + file + ": " + error);
                        sources.Add(source);
                    }
                }
                return sources;
            }
        }

        static string FindTableFile()
        {
            var path = Resources.Folder == null ? null : Path.Combine(Resources.Folder, TableFileName);
            return path != null && File.Exists(path) ? path : null;
        }

        /// <summary>Drops the loaded table and language, so the next use reads the file again.</summary>
        public static void Reset() { sources = null; mCurrentLanguage = null; }

        /// <summary>Starts in the device language if the table has it, else in its first language.
        /// Setting a language the table has (by name, name without region or code) switches to
        /// it and relocalizes; any other value is ignored.</summary>
        public static string CurrentLanguage
        {
            get
            {
                if (mCurrentLanguage == null)
                    mCurrentLanguage = GetSupportedLanguage(GetCurrentDeviceLanguage(true)) ?? GetAllLanguages().FirstOrDefault() ?? "";
                return mCurrentLanguage;
            }
            set
            {
                var supported = GetSupportedLanguage(value);
                if (string.IsNullOrEmpty(supported) || supported == mCurrentLanguage) return;
                mCurrentLanguage = supported;
                LocalizeAll(true);
            }
        }

        static string GetSupportedLanguage(string language)
        {
            foreach (var s in Sources)
            {
                int i = s.GetLanguageIndex(language);
                if (i >= 0) return s.mLanguages[i].Name;
            }
            return null;
        }

        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true) =>
            Sources.Any(s => s.GetLanguageIndex(Language, AllowDiscartingRegion, SkipDisabled) >= 0);

        /// <summary>The system's UI language by its English name: with its region when fullFormat
        /// ("English (United States)"), else the language alone ("English"); English when the
        /// system names none.</summary>
        public static string GetCurrentDeviceLanguage(bool fullFormat = false)
        {
            var culture = CultureInfo.CurrentUICulture;
            if (string.IsNullOrEmpty(culture.Name)) return "English";
            if (!fullFormat && !culture.IsNeutralCulture && culture.Parent != null && !string.IsNullOrEmpty(culture.Parent.Name)) culture = culture.Parent;
            return culture.EnglishName;
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true) =>
            Sources.SelectMany(s => s.GetLanguages()).Distinct().ToList();

        /// <summary>The term in the current language (or overrideLanguage), falling back to the
        /// first language that has it; null when the table lacks the term.</summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
        {
            TryGetTranslation(Term, out var translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);
            return translation;
        }

        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            foreach (var s in Sources)
                if (s.TryGetTranslation(Term, out Translation, overrideLanguage ?? CurrentLanguage)) return true;
            Translation = null;
            return false;
        }

        /// <summary>Tells every listener that the language changed.</summary>
        public static void LocalizeAll(bool Force = false) => OnLocalizeEvent?.Invoke();
    }
}
