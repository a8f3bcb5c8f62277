/*
 * Localization enums: spreadsheet update modes, combinable language data flags, plural categories
 * zero to five, and byte-sized translation flags Normal and AutoTranslated.
 */
using UnityEngine;
using System;

namespace I2.Loc
{
	public enum eSpreadsheetUpdateMode
	{
		None,
		Replace,
		Merge,
		AddNewTerms
	}

    [Flags]
    public enum eLanguageDataFlags
    {
        DISABLED = 1,

        KEEP_LOADED = 2,

        NOT_LOADED = 4,
    }

	public enum ePluralType
	{
		Zero = 0,
		One = 1,
		Two = 2,
		Few = 3,
		Many = 4,
		Plural = 5,
	}

    [Flags]
    public enum TranslationFlag : byte
    {
        Normal = 1,
        AutoTranslated = 2,
    }
}
