using System.Linq;
using UnityEngine;

namespace Mibeza
{
    public struct Locale
    {
        public string code;
        public SystemLanguage systemLanguage;
    }

    /// <summary>
    /// Utility class that manages locales/translations.
    /// </summary>
    public class Locales
    {
        /// <summary>
        /// Static implementation key values for text-to-speech and live text strings
        /// </summary>
        public static class LanguageCodes
        {
            /// <summary>
            /// Default is English, so changing English changes the fallback too; GetLanguageCode
            /// returns English directly rather than Default.
            /// </summary>
            public const string Default = English;
            public const string English = "en";
            public const string French = "fr";
            public const string German = "de";
            public const string EnglishUS = "en-US";
        }

        /// <summary>
        /// Order matters for lookups by system language: English comes before English-US, so a
        /// plain English device that is not in the US region always maps to "en", never "en-US".
        /// </summary>
        static readonly Locale[] SupportedLocales = new []
        {
            new Locale { code = LanguageCodes.English, systemLanguage = SystemLanguage.English },
            new Locale { code = LanguageCodes.French, systemLanguage = SystemLanguage.French },
            new Locale { code = LanguageCodes.German, systemLanguage = SystemLanguage.German },
            new Locale { code = LanguageCodes.EnglishUS, systemLanguage = SystemLanguage.English }
        };

        /// <summary>
        /// Gets the codes of all supported languages.
        /// </summary>
        public static string[] GetSupportedLanguageCodes() =>
            SupportedLocales.Select(locale => locale.code).ToArray();

        /// <summary>
        /// Gets the device's current System Language.
        /// </summary>
        public static SystemLanguage GetSystemLanguage() => Application.systemLanguage;

        /// <summary>
        /// Given a System Language value, returns the corresponding language code for that language.
        /// If no match is found, we return the default (currently English).
        /// </summary>
        public static string GetLanguageCode(SystemLanguage systemLanguage)
        {
            // We want English-US to be separate to English-Other.
            if (systemLanguage == SystemLanguage.English && IsUSEnglish())
            {
                // Region, not language, decides this: an English device set to region US gets
                // "en-US", every other English device gets "en".
                return LanguageCodes.EnglishUS;
            }

            // Find a suitable language if possible. Default to English.
            return SupportedLocales.FirstOrDefault(locale => locale.systemLanguage == systemLanguage).code ?? LanguageCodes.English;
        }

        static bool IsUSEnglish()
        {
            // Uses the .NET current region, which can differ from Unity's system language.
            return System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName == "US";
        }
    }
}
