// Stands in for I2 Localization's LocalizationManager (I2.Loc): the loaded language sources, the current
// language (kept in PlayerPrefs) and the translation of terms, with the global parameters filled in.
// The global source is the shipped term table I2Languages.csv (Resources "I2Languages", else the copy
// built into this assembly). A term with no translation reads as its own name.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        const string GlobalSourceName = "I2Languages", LanguagePref = "I2 Language";

        public static List<LanguageSourceData> Sources = new List<LanguageSourceData>();
        public static bool postIntroSourceLoaded;
        internal static readonly List<RegisterGlobalParameters> ParamManagers = new List<RegisterGlobalParameters>();

        static LanguageSourceData globalSource;
        static string mCurrentLanguage, mLanguageCode;

        public static string CurrentLanguage
        {
            get { InitializeIfNeeded(); return mCurrentLanguage; }
            set
            {
                // Here a new language is only stored with its code and saved to PlayerPrefs, while
                // I2 Localization also re-localizes the loaded text and raises its localize event.
                InitializeIfNeeded();
                if (!HasLanguage(value) || value == mCurrentLanguage) return;
                mCurrentLanguage = value;
                mLanguageCode = GetLanguageCode(value);
                PlayerPrefs.SetString(LanguagePref, value);
            }
        }

        public static string CurrentLanguageCode
        {
            get { InitializeIfNeeded(); return mLanguageCode; }
        }

        static void InitializeIfNeeded()
        {
            if (mCurrentLanguage != null) return;
            UpdateSources();
            string saved = PlayerPrefs.GetString(LanguagePref, "");
            var all = GetAllLanguages();
            mCurrentLanguage = HasLanguage(saved) ? saved : all.Count > 0 ? all[0] : "";
            mLanguageCode = GetLanguageCode(mCurrentLanguage);
        }

        public static void UpdateSources()
        {
            if (globalSource == null)
            {
                globalSource = new LanguageSourceData();
                globalSource.Import_CSV(LoadGlobalText());
            }
            if (!Sources.Contains(globalSource)) Sources.Add(globalSource);
        }

        static string LoadGlobalText()
        {
            var asset = Resources.Load<TextAsset>(GlobalSourceName);
            if (asset != null && !string.IsNullOrEmpty(asset.text)) return asset.text;
            using (var s = typeof(LocalizationManager).Assembly.GetManifestResourceStream(GlobalSourceName + ".csv"))
                return s == null ? null : new StreamReader(s).ReadToEnd();
        }

        public static void AddSource(LanguageSourceData source)
        {
            if (source != null && !Sources.Contains(source)) Sources.Add(source);
        }

        public static void RemoveSource(LanguageSourceData source) => Sources.Remove(source);

        public static bool HasLanguage(string Language)
        {
            if (string.IsNullOrEmpty(Language)) return false;
            foreach (var s in Sources)
                if (s.GetLanguageIndex(Language) >= 0) return true;
            return false;
        }

        /// <summary>
        /// SkipDisabled is ignored here, so every language of every source is listed, while I2
        /// Localization leaves out disabled languages when it is true.
        /// </summary>
        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            var all = new List<string>();
            foreach (var s in Sources)
                foreach (var l in s.languages)
                    if (!all.Contains(l)) all.Add(l);
            return all;
        }

        static string GetLanguageCode(string language)
        {
            foreach (var s in Sources)
            {
                int i = s.GetLanguageIndex(language);
                if (i >= 0) return s.codes[i];
            }
            return "";
        }

        public static string GetTranslation(string Term)
        {
            string language = CurrentLanguage;
            foreach (var s in Sources)
            {
                string t = s.GetTranslation(Term, language);
                if (!string.IsNullOrEmpty(t)) return ApplyGlobalParams(t);
            }
            return Term;
        }

        // Replaces each {[NAME]} with the value that a registered global parameter source gives for NAME.
        static string ApplyGlobalParams(string text)
        {
            int start = 0;
            while ((start = text.IndexOf("{[", start)) >= 0)
            {
                int end = text.IndexOf("]}", start);
                if (end < 0) break;
                string name = text.Substring(start + 2, end - start - 2), value = null;
                foreach (var p in ParamManagers)
                    if ((value = p.GetParameterValue(name)) != null) break;
                if (value == null) { start = end; continue; }
                text = text.Substring(0, start) + value + text.Substring(end + 2);
                start += value.Length;
            }
            return text;
        }
    }
}
