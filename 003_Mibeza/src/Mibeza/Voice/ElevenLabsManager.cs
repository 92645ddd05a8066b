/*
 * Builds a JSON text-to-speech request, posts it to the configured ElevenLabs endpoint and turns
 * the raw PCM reply into a mono AudioClip. The request settings class supplies the model and voice
 * settings, and the manager adds the text at call time. The singleton reads its endpoint and key
 * on every call, so config changes apply to the next request. The SampleRate constant is used both
 * to ask for the audio format and to build the clip, which keeps the two in agreement.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Mibeza.Utility;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Mibeza.Voice
{
    /// <summary>
    /// Body settings of an ElevenLabs text-to-speech request (the text is added per call).
    /// </summary>
    [Serializable]
    public class ElevenLabsTextToSpeechRequest
    {
        [Serializable]
        public class VoiceSettings
        {
            /// <summary>
            /// Defaults used when the caller passes no request data; the snake_case field names
            /// become the JSON keys as written.
            /// </summary>
            public float stability = 0.5f;
            public float similarity_boost = 0.75f;
            public float style;
            public bool use_speaker_boost = true;
        }

        public string model_id = "eleven_multilingual_v2";
        public VoiceSettings voice_settings = new VoiceSettings();
    }

    /// <summary>
    /// Synthesises speech with ElevenLabs as 16 kHz 16 bit mono PCM and returns it as a clip.
    /// The endpoint and key are read from the config ("ElevenLabs/endpoint", "ElevenLabs/apikey").
    /// </summary>
    public class ElevenLabsManager : Singleton<ElevenLabsManager>
    {
        /// <summary>
        /// Used in the output_format query and as the clip's rate; changing it in one place changes
        /// both.
        /// </summary>
        private const int SampleRate = 16000;

        /// <summary>
        /// Null (logged) when not configured or when the request fails.
        /// </summary>
        public async Task<AudioClip> GetElevenLabsAsync(string text, ElevenLabsTextToSpeechRequest requestData, string voiceID)
        {
            string endpoint = ConfigManager.Get("ElevenLabs/endpoint", null, ConfigManager.Layer.Combined);
            string apiKey = ConfigManager.Get("ElevenLabs/apikey", null, ConfigManager.Layer.Combined);
            if (string.IsNullOrEmpty(endpoint) || string.IsNullOrEmpty(apiKey))
            {
                Debug.LogError("ElevenLabs endpoint or key is not configured");
                return null;
            }

            // A null request falls back to the defaults, such as model eleven_multilingual_v2 and
            // stability 0.5.
            requestData ??= new ElevenLabsTextToSpeechRequest();
            // The anonymous object takes its JSON keys from the member names, so the body's keys
            // are text, model_id and voice_settings.
            string body = JsonConvert.SerializeObject(new
            {
                text,
                requestData.model_id,
                requestData.voice_settings
            });

            string url = $"{endpoint.TrimEnd('/')}/v1/text-to-speech/{Uri.EscapeDataString(voiceID ?? "")}?output_format=pcm_{SampleRate}";
            using (var request = new UnityWebRequest(url, "POST"))
            {
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(body));
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");
                request.SetRequestHeader("xi-api-key", apiKey);
                // The send is not awaited directly; the loop below polls it every 50 ms so the
                // caller can await without blocking.
                request.SendWebRequest();

                while (!request.isDone)
                    await System.Threading.Tasks.Task.Delay(50);

                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"ElevenLabs request failed: {request.error}");
                    return null;
                }

                byte[] pcm = request.downloadHandler.data;
                // Two bytes make one sample, and an odd trailing byte is dropped by the integer
                // division.
                float[] samples = new float[pcm.Length / 2];
                for (int i = 0; i < samples.Length; i++)
                    samples[i] = BitConverter.ToInt16(pcm, i * 2) / 32768f;

                // Max(1, …) keeps the clip length at least one when the reply is empty.
                AudioClip clip = AudioClip.Create("ElevenLabsTTS", Mathf.Max(1, samples.Length), 1, SampleRate, false);
                clip.SetData(samples, 0);
                return clip;
            }
        }
    }
}
