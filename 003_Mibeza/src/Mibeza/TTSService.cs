/*
 * Serves as the static entry point for speech generation, holding the voice bank, the active
 * provider id and the fallback language shared with providers. Initialise must run before the bank
 * holds voices: it sets the provider, loads a persistent or bundled bank, then swaps in a cloud
 * copy when a newer version exists. GenerateAudioClip forwards each request to the cached provider
 * and retries once in the fallback language if the call throws.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibeza
{
    public static class TTSService
    {
        public static VoiceProfileBank voiceBank;
        private static TTSProvider providerId = TTSProvider.Azure;
        public static string fallbackLanguage = "en";
        /// <summary>
        /// An empty bank is created up front so voiceBank is non-null before Initialise finishes.
        /// </summary>
        static TTSService()
        {
            voiceBank = new VoiceProfileBank
            {
                schema = new Mibeza.GoogleSheetSchema
                {
                    version = "1.0",
                    schemaVersion = "1.0",
                    created = ""
                },
                voices = new System.Collections.Generic.List<VoiceProfile>()
            };
        }

        public static async Task Initialise(TTSProvider provider)
        {
            SetProvider(provider);

            await LoadVoiceBank();
        }

        public static bool VoiceSupported(string voiceKey)
        {
            return voiceBank.GetVoiceProfile(voiceKey) != null;
        }

        public static async Task<AudioClip> GenerateAudioClip(
            string text,
            string voiceKey,
            SerializableKeyValuePair[] emotionData,
            string language = null)
        {
            // A null language means the fallback language, "en" by default.
            language ??= fallbackLanguage;

            var provider = TTSProviderFactory.GetProvider(providerId);
            try
            {
                return await provider.GenerateAudioClip(
                    text,
                    voiceKey,
                    emotionData,
                    language);
            }
            catch (System.Exception e)
            {
                // The Azure provider logs most failures and returns null without throwing, so this
                // retry runs only for exceptions that escape it; a null result is passed back as
                // is.
                Debug.LogError($"TTS generation failed: {e.Message}");
                // Try fallback language
                if (language != fallbackLanguage)
                {
                    try
                    {
                        return await provider.GenerateAudioClip(
                            text,
                            voiceKey,
                            emotionData,
                            fallbackLanguage);
                    }
                    catch (System.Exception fallbackError)
                    {
                        Debug.LogError($"TTS fallback generation failed: {fallbackError.Message}");
                    }
                }
            }

            return null;
        }

        private static void SetProvider(TTSProvider provider)
        {
            providerId = provider;
        }

        private static async Task LoadVoiceBank()
        {
            // The persistent copy takes precedence, and the bundled Resources "VoiceBank" text
            // asset is used only when none is returned.
            voiceBank = VoiceBankHandler.LoadVoiceBankFromPersistent();
            if (voiceBank == null)
            {
                // TypeNameHandling.Auto lets $type entries in the JSON choose concrete subclasses
                // for polymorphic members.
                voiceBank
                    = JsonConvert.DeserializeObject<VoiceProfileBank>(Resources.Load<TextAsset>("VoiceBank").text,
                    new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Auto
                    });
            }
            // Fetch latest VoiceBank version from cloud
            int latestMetaVersion = await VoiceBankHandler.GetLatestMetaVersion();
            // Versions are compared as integers, so schema.version must parse as one; for example,
            // a local "3" against cloud version 4 triggers a download, and a null download keeps
            // the current bank.
            if (latestMetaVersion > int.Parse(voiceBank.schema.version))
            {
                Debug.Log("New voice profiles bank version available: " + latestMetaVersion);
                // Fetch latest voice profiles bank from cloud
                VoiceProfileBank voiceBankFromCloud = await VoiceBankHandler.DownloadLatestVoiceBank();
                if (voiceBankFromCloud != null)
                {
                    voiceBank = voiceBankFromCloud;
                    Debug.Log("Voice profiles bank updated");
                }
            }
        }
    }
}
