using System.Collections.Generic;
using System.IO;
using Mibeza.Voice;
using UnityEngine;

namespace Mibeza.Startup
{
    /// <summary>
    /// The scene objects of speech and the LLM: text to speech and its voice bank, the holder of
    /// step controllers (the speech button controller of voice commands is with the tools'
    /// accessibility objects).
    /// </summary>
    public static partial class MainScene
    {
        static partial void AddSpeech(Transform root, Transform canvas)
        {
            // Built as the engine loads the asset: its list is set first, then it is enabled.
            var voices = new TTSEmotionalVoiceConfig();
            voices.ttsEmotionalVoiceConfig = new List<TTSEmotionalVoiceConfigEntry>
            {
                new TTSEmotionalVoiceConfigEntry { llmEmotion = LLMEmotion.chat, volume = 100f, rate = 1f, minIntensity = 0.1f, maxIntensity = 2f },
                new TTSEmotionalVoiceConfigEntry { llmEmotion = LLMEmotion.angry, volume = 100f, rate = 1.1f, minIntensity = 0.5f, maxIntensity = 2f },
            };
            voices.OnEnable();
            var tts = Views.Add<TextToSpeechManager>(root, "TextToSpeech");
            Views.Set(tts, "ttsEmotionalVoiceConfig", voices);
            Views.Set(tts, "azureTextToSpeech", tts.gameObject.AddComponent<AzureTextToSpeech>());

            Resources.Register("VoiceBank", new TextAsset(Embedded("Mibeza.Startup.VoiceBank.json")));

            // Where ControllerSpawnerNode puts a controller such as the chat's.
            Views.Object("Controllers", canvas);
        }

        static string Embedded(string name)
        {
            using (var reader = new StreamReader(typeof(MainScene).Assembly.GetManifestResourceStream(name)))
                return reader.ReadToEnd();
        }
    }
}
