// Stand-in for I2 Localization's LocalizationManager: terms looked up in the current language of the added sources.
using System.Collections.Generic;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static List<LanguageSourceData> Sources { get; } = new List<LanguageSourceData>();

        /// <summary>
        /// Matched case-insensitively against each source's language codes.
        /// </summary>
        public static string CurrentLanguageCode { get; set; } = "";

        /// <summary>
        /// The first non-empty translation in the current language, searching the sources in order;
        /// when none has one, the term in a source's first language (the fallback to the main
        /// language, for a language the sources lack); null when no source has the term.
        /// </summary>
        public static string GetTranslation(string Term)
        {
            return Find(Term, source => source.GetLanguageIndexFromCode(CurrentLanguageCode)) ?? Find(Term, source => 0);
        }

        static string Find(string Term, System.Func<LanguageSourceData, int> language)
        {
            foreach (LanguageSourceData source in Sources)
            {
                int index = language(source);
                TermData term = source.GetTermData(Term);
                if (index >= 0 && term != null && index < term.Languages.Length && !string.IsNullOrEmpty(term.Languages[index]))
                {
                    return term.Languages[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Every term of every source, each once.
        /// </summary>
        public static List<string> GetTermsList()
        {
            List<string> terms = new List<string>();
            foreach (LanguageSourceData source in Sources)
            {
                foreach (TermData term in source.mTerms)
                {
                    if (!terms.Contains(term.Term))
                    {
                        terms.Add(term.Term);
                    }
                }
            }
            return terms;
        }

        public static void RemoveSource(LanguageSourceData source)
        {
            Sources.Remove(source);
        }

        /// <summary>
        /// Would refresh the localised components on screen; there are none here.
        /// </summary>
        public static void LocalizeAll()
        {
        }
    }
}
