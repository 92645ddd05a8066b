/*
 * Wraps the I2 LocalizationManager. It switches the language, looks up terms and turns shorthand
 * tags into TextMeshPro rich text, and picks a string from a per-language dictionary. It also
 * enumerates a scenario's terms by adding that scenario's language source, reading its term list
 * and removing the source again, so LoadLocalisationFromScenario and
 * UnloadLocalisationFromScenario are used as a pair.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using I2.Loc;

namespace Mibeza
{
    public static class Localisation
    {
        /// <summary>
        /// This static class simplifies interactions with the I2 Localisation system.
        /// </summary>

        public static void SetLanguage(string languageCode)
        {
            LocalizationManager.CurrentLanguageCode = languageCode;
            // Re-applies translations to every localised component so already-visible text
            // switches language.
            LocalizationManager.LocalizeAll();
        }

        /// <summary>
        /// Returns every registered term key that begins with the given text, or an empty list if
        /// none does.
        /// </summary>
        public static List<string> GetPartialKeyMatches(string keyStartsWith)
        {
            List<string> matchingKeys = new List<string>();

            var terms = LocalizationManager.GetTermsList();

            foreach (string termKey in terms)
            {
                if (termKey.StartsWith(keyStartsWith))
                {
                    matchingKeys.Add(termKey);
                }
            }

            return matchingKeys;
        }

        /// <summary>
        /// Returns the raw text of a term
        /// (ignoring any formatting tags)
        /// </summary>
        public static string GetRawText(string term, bool allowEmpty = true)
        {
            // A leading slash is removed before lookup, so "/menu/title" and "menu/title" find the
            // same term.
            string unformattedText = term.StartsWith("/") ? LocalizationManager.GetTranslation(term.Substring(1)) : LocalizationManager.GetTranslation(term);

            // With allowEmpty false, a missing or empty translation is logged and the term key
            // itself is returned, so the key shows on screen instead of blank text.
            if (string.IsNullOrEmpty(unformattedText) && !allowEmpty)
            {
                Debug.LogWarning("Missing string term " + term);
                return term;
            }
            return unformattedText;
        }

        public static string GetText(string term, bool allowEmpty = true)
        {
            string formattedText = GetRawText(term, allowEmpty);

            // Tags are replaced only in non-empty text, and closing tags such as </li> and </bi>
            // become </indent> to match the indent each opening tag adds.
            if (!string.IsNullOrEmpty(formattedText))
            {
                formattedText = formattedText.Replace("<pr>", "<color=#FF9416>"); // Primary colour
                formattedText = formattedText.Replace("</pr>", "</color>"); // Primary colour - end

                formattedText = formattedText.Replace("<li>", "<color=#FF9416>•</color><indent=5%>"); // Bullet colour
                formattedText = formattedText.Replace("<lii>", "<indent=5%>•<indent=10%>"); //Bullet level 2
                formattedText = formattedText.Replace("</li>", "</indent>"); // Pop indent
                formattedText = formattedText.Replace("</lii>", "</indent></indent>"); // Pop indent
                formattedText = formattedText.Replace("<li->", "<color=#FF9416>" + "香" + "</color><indent=5%>"); // Dash symbol custom font
                formattedText = formattedText.Replace("<li+>", "<color=#FF9416>" + "馘" + "</color><indent=5%>"); // Plus symbol custom font

                formattedText = formattedText.Replace("<bi>", "•<indent=5%>"); // Bullet
                formattedText = formattedText.Replace("<bii>", "<indent=5%>•<indent=10%>"); //Bullet level 2
                formattedText = formattedText.Replace("</bi>", "</indent>"); //Pop indent
                formattedText = formattedText.Replace("</bii>", "</indent></indent>"); //Pop indent
            }

            return formattedText;
        }

        public static LanguageSourceData LoadLocalisationFromScenario(Scenario scenario)
        {
            LocalizationManager.CurrentLanguageCode = ConfigManager.Get("languageCode");
            // The scenario's localisation must be a LanguageSourceAsset; otherwise the cast gives
            // null and reading mSource throws.
            LanguageSourceData translator = (scenario.localisation as LanguageSourceAsset).mSource;
            // Clear the old optimised lookup
            translator.UpdateDictionary();
            // Adds the source on every call, so each load must be matched by
            // UnloadLocalisationFromScenario.
            LocalizationManager.Sources.Add(translator);
            LocalizationManager.LocalizeAll();

            return translator;
        }

        public static void UnloadLocalisationFromScenario(Scenario scenario)
        {
            LocalizationManager.RemoveSource((scenario.localisation as LanguageSourceAsset).mSource);
        }

        public static List<string> GetIDSThatContainSuffix(Scenario scenario, string prefix)
        {
            List<string> terms = new List<string>();

            if (scenario == null) { return null; };

            var translator = LoadLocalisationFromScenario(scenario);

            foreach (var item in translator.mTerms)
            {
                // first find one that has our prefix
                if (item.Term.Contains(prefix) && Path.GetDirectoryName(item.Term).Replace('\\', '/') == prefix)
                {
                    terms.Add(item.Term);
                }
            }

            UnloadLocalisationFromScenario(scenario);

            return terms;
        }

        public static List<string> GetAllLocalisationTabs(Scenario scenario)
        {
            List<string> tabs = new List<string>();

            if (scenario == null) { return null; };

            var translator = LoadLocalisationFromScenario(scenario);

            foreach (var item in translator.mTerms)
            {
                // The tab is the text before the first slash; one entry is added per term, so two
                // terms under "menu/" give "menu" twice.
                string tabName = item.Term.Split('/')[0];
                tabs.Add(tabName);
            }

            UnloadLocalisationFromScenario(scenario);

            return tabs;
        }

        /// <summary>
        /// For example, with current language "fr" and a dictionary holding only "en", the English
        /// string is returned; with neither key present, an empty string is returned.
        /// </summary>
        public static string GetLocalised(Dictionary<string, string> localisations)
        {
            if (localisations == null)
            {
                return "";
            }

            string currentLanguageCode = LocalizationManager.CurrentLanguageCode;

            // check if we have our current language
            if (localisations.TryGetValue(currentLanguageCode, out string localised))
            {
                return localised;
            }

            // otherwise try with the default en
            if (localisations.TryGetValue("en", out string defaultLocalisation))
            {
                return defaultLocalisation;
            }

            // give up
            return "";
        }
    }
}
