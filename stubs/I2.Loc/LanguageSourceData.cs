// Stand-in for I2 Localization's LanguageSourceData: a table of terms with one translation per language.
using System;
using System.Collections;
using System.Collections.Generic;

namespace I2.Loc
{
    [Serializable]
    public class LanguageData
    {
        public string Code;
    }

    [Serializable]
    public class TermData
    {
        public string Term;
        /// <summary>
        /// One text per language, in the order of the source's mLanguages.
        /// </summary>
        public string[] Languages = new string[0];
    }

    [Serializable]
    public class LanguageSourceData
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<TermData> mTerms = new List<TermData>();

        [NonSerialized]
        private Dictionary<string, TermData> mDictionary;

        /// <summary>
        /// Rebuilds the term lookup; needed after mTerms is changed directly.
        /// </summary>
        public void UpdateDictionary()
        {
            mDictionary = new Dictionary<string, TermData>();
            foreach (TermData term in mTerms)
            {
                mDictionary[term.Term] = term;
            }
        }

        public TermData GetTermData(string term)
        {
            if (mDictionary == null)
            {
                UpdateDictionary();
            }
            return term != null && mDictionary.TryGetValue(term, out TermData data) ? data : null;
        }

        /// <summary>
        /// Adds a language (a text slot in every term); returns its index.
        /// </summary>
        public int AddLanguage(string name, string code)
        {
            mLanguages.Add(new LanguageData { Code = code });
            foreach (TermData term in mTerms)
            {
                Array.Resize(ref term.Languages, mLanguages.Count);
            }
            return mLanguages.Count - 1;
        }

        /// <summary>
        /// The term's data, added with empty texts when missing.
        /// </summary>
        public TermData AddTerm(string term)
        {
            TermData data = GetTermData(term);
            if (data == null)
            {
                data = new TermData { Term = term, Languages = new string[mLanguages.Count] };
                mTerms.Add(data);
                mDictionary[term] = data;
            }
            return data;
        }

        public int GetLanguageIndexFromCode(string code)
        {
            return mLanguages.FindIndex(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// No download happens here: the source keeps its data.
        /// </summary>
        public IEnumerator Import_Google_Coroutine(bool JustCheck, bool ForceUpdate)
        {
            yield break;
        }

        public void ApplyDownloadedDataFromGoogle(bool ForceUpdate = false)
        {
        }
    }
}
