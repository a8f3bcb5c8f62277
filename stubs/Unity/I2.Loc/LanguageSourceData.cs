// Stand-in for I2 Localization's term table (LanguageSourceData with its languages and terms),
// filled from a CSV text: header `Key[,Type][,Desc],<Language>[ [code]],...`, one term a row,
// RFC 4180 quoting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace I2.Loc
{
    public enum eTermType { Text, Font, Texture, AudioClip, GameObject, Sprite, Material, Child, Mesh, TextMeshPFont, Object, Video }

    [Serializable]
    public class LanguageData
    {
        public string Name;
        public string Code;
    }

    [Serializable]
    public class TermData
    {
        public string Term;
        public eTermType TermType = eTermType.Text;
        public string Description;
        public string[] Languages = new string[0];
        public string GetTranslation(int idx) => idx >= 0 && idx < Languages.Length ? Languages[idx] : null;
    }

    [Serializable]
    public class LanguageSourceData
    {
        public List<TermData> mTerms = new List<TermData>();
        public List<LanguageData> mLanguages = new List<LanguageData>();
        [NonSerialized] public Dictionary<string, TermData> mDictionary = new Dictionary<string, TermData>(StringComparer.Ordinal);

        public TermData GetTermData(string term) => term != null && mDictionary.TryGetValue(term, out var t) ? t : null;

        public List<string> GetLanguages() => mLanguages.Select(l => l.Name).ToList();

        /// <summary>Matches the language's name, then (AllowDiscartingRegion) its name without the
        /// region, then its code; -1 when the table lacks it.</summary>
        public int GetLanguageIndex(string language, bool AllowDiscartingRegion = true, bool SkipDisabled = true)
        {
            // SkipDisabled is ignored in this stub, because its LanguageData has no enabled flag;
            // in I2, passing true skips languages that are marked disabled.
            if (string.IsNullOrEmpty(language)) return -1;
            int idx = mLanguages.FindIndex(l => string.Equals(l.Name, language, StringComparison.OrdinalIgnoreCase));
            if (idx < 0 && AllowDiscartingRegion)
                idx = mLanguages.FindIndex(l => string.Equals(WithoutRegion(l.Name), WithoutRegion(language), StringComparison.OrdinalIgnoreCase));
            if (idx < 0)
                idx = mLanguages.FindIndex(l => string.Equals(l.Code, language, StringComparison.OrdinalIgnoreCase)
                    || (AllowDiscartingRegion && string.Equals(WithoutRegion(l.Code), WithoutRegion(language), StringComparison.OrdinalIgnoreCase)));
            return idx;
        }

        static string WithoutRegion(string s)
        {
            if (s == null) return null;
            int i = s.IndexOfAny(new[] { '(', '[', '-', '_' });
            return (i > 0 ? s.Substring(0, i) : s).Trim();
        }

        /// <summary>The term in the language; a missing or empty one falls back to the first
        /// language that has it. False when the term is unknown.</summary>
        public bool TryGetTranslation(string term, out string Translation, string overrideLanguage)
        {
            Translation = null;
            var data = GetTermData(term);
            if (data == null) return false;
            Translation = data.GetTranslation(GetLanguageIndex(overrideLanguage));
            if (string.IsNullOrEmpty(Translation))
                Translation = data.Languages.FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? "";
            return true;
        }

        /// <summary>Reads a CSV table in place of the terms. Returns an error text, "" on success.
        /// (The game's src/I2/Loc holds I2's update-mode enum, so only Replace is offered here.)</summary>
        public string Import_CSV(string Category, string CSVstring, char Separator = ',')
        {
            var rows = ReadCSV(CSVstring ?? "", Separator);
            if (rows.Count == 0 || rows[0].Length == 0 || rows[0][0].Trim() != "Key") return "Bad CSV header: the first column must be Key";
            mTerms.Clear(); mDictionary.Clear(); mLanguages.Clear();

            var header = rows[0];
            int typeCol = Array.IndexOf(header, "Type"), descCol = Array.IndexOf(header, "Desc");
            var langOfCol = new int[header.Length];
            for (int c = 1; c < header.Length; c++)
            {
                langOfCol[c] = -1;
                if (c == typeCol || c == descCol) continue;
                string name = header[c].Trim(), code = null;
                int b = name.IndexOf('[');
                if (b > 0 && name.EndsWith("]")) { code = name.Substring(b + 1, name.Length - b - 2).Trim(); name = name.Substring(0, b).Trim(); }
                if (code == null)
                    code = CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(ci => ci.EnglishName == name)?.Name;
                int li = mLanguages.FindIndex(l => l.Name == name);
                if (li < 0) { mLanguages.Add(new LanguageData { Name = name, Code = code }); li = mLanguages.Count - 1; }
                langOfCol[c] = li;
            }

            for (int r = 1; r < rows.Count; r++)
            {
                var row = rows[r];
                string key = row[0].Trim();
                if (key == "") continue;
                var term = GetTermData(key);
                if (term == null) { term = new TermData { Term = key }; mTerms.Add(term); mDictionary[key] = term; }
                if (term.Languages.Length < mLanguages.Count) { var l = term.Languages; Array.Resize(ref l, mLanguages.Count); term.Languages = l; }
                if (typeCol > 0 && typeCol < row.Length && Enum.TryParse(row[typeCol], true, out eTermType type)) term.TermType = type;
                if (descCol > 0 && descCol < row.Length) term.Description = row[descCol];
                for (int c = 1; c < header.Length && c < row.Length; c++)
                    if (langOfCol[c] >= 0) term.Languages[langOfCol[c]] = row[c];
            }
            return "";
        }

        // RFC 4180: fields separated by Separator, quoted fields may hold separators, line breaks
        // and doubled quotes.
        static List<string[]> ReadCSV(string text, char Separator)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch != '"') field.Append(ch);
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if (ch == '"') quoted = true;
                else if (ch == Separator) { row.Add(field.ToString()); field.Clear(); }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString()); field.Clear();
                    rows.Add(row.ToArray()); row.Clear();
                }
                else field.Append(ch);
            }
            if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row.ToArray()); }
            rows.RemoveAll(r => r.Length == 1 && r[0] == "");
            return rows;
        }
    }
}
