// Stands in for I2 Localization's language sources (I2.Loc): LanguageSourceData holds a term table read
// from CSV text (a header "Key,Language [code],..." and one row per term); LanguageSourceAsset is the
// asset that carries one.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    [Serializable]
    public class LanguageSourceData
    {
        internal readonly List<string> languages = new List<string>(), codes = new List<string>();
        readonly Dictionary<string, string[]> terms = new Dictionary<string, string[]>();

        internal int GetLanguageIndex(string language) => languages.IndexOf(language);

        internal string GetTranslation(string term, string language)
        {
            int i = GetLanguageIndex(language);
            return i >= 0 && term != null && terms.TryGetValue(term, out var row) && i < row.Length ? row[i] : null;
        }

        internal void Import_CSV(string csv)
        {
            if (string.IsNullOrEmpty(csv)) return;
            var rows = ReadCsv(csv);
            if (rows.Count == 0) return;
            var header = rows[0];
            for (int c = 1; c < header.Count; c++)
            {
                string h = header[c].Trim(), code = "";
                int b = h.IndexOf('[');
                if (b >= 0 && h.EndsWith("]")) { code = h.Substring(b + 1, h.Length - b - 2); h = h.Substring(0, b).Trim(); }
                languages.Add(h);
                codes.Add(code);
            }
            for (int r = 1; r < rows.Count; r++)
            {
                var row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
                var values = new string[languages.Count];
                for (int c = 1; c < row.Count && c <= values.Length; c++) values[c - 1] = row[c];
                terms[row[0]] = values;
            }
        }

        // Splits CSV text into rows of fields; a quoted field may hold commas, line breaks and "" for a quote.
        static List<List<string>> ReadCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else field.Append(ch);
                }
                else if (ch == '"') quoted = true;
                else if (ch == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (ch == '\n' || ch == '\r')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString()); field.Clear();
                    rows.Add(row); row = new List<string>();
                }
                else field.Append(ch);
            }
            if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }

    public class LanguageSourceAsset : ScriptableObject
    {
        public LanguageSourceData mSource = new LanguageSourceData();
    }
}
