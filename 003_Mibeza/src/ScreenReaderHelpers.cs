using I2.Loc;
using System.Text.RegularExpressions;
using UnityEngine;

public class ScreenReaderHelpers
{
    /// <summary>
    /// Looks up a clip ID for displayed text, in order: exact match in scenario bank, exact in app
    /// bank, similar in scenario bank, similar in app bank. The scenario bank is only searched
    /// while inside content. With no match, id is empty and bank is null.
    /// </summary>
    public static void FindAudioClipIDByText(string text, out string id, out ScreenReaderBank bank)
    {
        // Initialize id to empty string
        id = "";
        bank = null;

        // Strips rich text tags such as <b> before comparing, because bank texts are stored
        // without markup.
        text = Regex.Replace(text, "<.*?>", string.Empty);

        string locale = LocalizationManager.CurrentLanguageCode;


        // Check if the currently active scenario has a screen reader bank and try to find the matching audio data
        if (Mibeza.StepSequencer.Instance.InsideContent() && TryFindAudioClip(Mibeza.ScenarioManager.Instance.CurrentScenario.screenReaderBank, text, locale, out id, out bank))
        {
            return;
        }

        // Check if the currently active app has a screen reader bank and try to find the matching audio data
        if (TryFindAudioClip(Mibeza.Audio.AudioController.Instance.appScreenReaderBank, text, locale, out id, out bank))
        {
            return;
        }

        if (Mibeza.StepSequencer.Instance.InsideContent())
        {
            if (TryFindSimilarAudioClip(Mibeza.ScenarioManager.Instance.CurrentScenario.screenReaderBank, text, locale, out id, out bank))
            {
                return;
            }
        }

        TryFindSimilarAudioClip(Mibeza.Audio.AudioController.Instance.appScreenReaderBank, text, locale, out id, out bank);
    }

    /// <summary>
    /// Returns the first entry whose text equals the input exactly for the given locale; the
    /// comparison is case sensitive.
    /// </summary>
    private static bool TryFindAudioClip(ScreenReaderBank bankToSearch, string text, string languageCode, out string id, out ScreenReaderBank bank)
    {
        // Initialize id to empty string
        id = "";
        bank = null;

        if (!bankToSearch)
        {
            return false;
        }

        // Check if the screen reader bank has audio data for the current language
        foreach (var languageBank in bankToSearch.banks)
        {
            if (languageBank.locale == languageCode)
            {
                // Search for the matching audio data based on the text input
                foreach (var audioData in languageBank.audioDatas)
                {
                    if (text == audioData.text)
                    {
                        id = audioData.ID;
                        bank = bankToSearch;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same search as the exact lookup but accepts the first entry similar at the 0.65 threshold,
    /// so entry order in the bank decides ties.
    /// </summary>
    private static bool TryFindSimilarAudioClip(ScreenReaderBank bankToSearch, string text, string languageCode, out string id, out ScreenReaderBank bank)
    {
        // Initialize id to empty string
        id = "";
        bank = null;

        if (!bankToSearch)
        {
            return false;
        }

        // Check if the screen reader bank has audio data for the current language
        foreach (var languageBank in bankToSearch.banks)
        {
            if (languageBank.locale == languageCode)
            {
                // Search for the matching audio data based on the text input
                foreach (var audioData in languageBank.audioDatas)
                {
                    if (Mibeza.Utility.TextUtils.AreStringsSimilar(text, audioData.text, 0.65f))
                    {
                        id = audioData.ID;
                        bank = bankToSearch;
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
