/*
 * Holds Azure-specific emotion settings and normalises them before they reach SSML. A static table
 * gives each LLMEmotion a default speaking rate and a style-degree range. ValidateEmotionData
 * builds a fresh object whose style is a known emotion name, with the degree clamped into that
 * emotion's range, volume into 0–100 and rate into 0.5–2.0. Numbers are parsed and written in the
 * invariant culture with one decimal place, so results do not depend on the device locale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Degree and rate stay strings so they can go straight into SSML attributes; volume is an
    /// integer percentage.
    /// </summary>
    public class AzureVoiceEmotionData : VoiceEmotionData
    {
        public string style;
        public string styleDegree;
        public int volume;
        public string rate;
    }

    /// <summary>
    /// Per-emotion limits: rate is the default used when no valid rate is given, and
    /// styleDegreeMain and styleDegreeMax bound the style degree.
    /// </summary>
    [Serializable]
    public struct AzureEmotionConfig
    {
        public LLMEmotion emotion;
        public float volume;        // MSTTS volume (0-100)
        public float rate;         // SSML rate
        public float styleDegreeMax;
        public float styleDegreeMain;

        public AzureEmotionConfig(LLMEmotion emotion, float volume,
                                 float rate, float styleMax, float styleMin)
        {
            this.emotion = emotion;
            this.volume = volume;
            this.rate = rate;
            styleDegreeMax = styleMax;
            // The styleMin argument is stored as styleDegreeMain, the lower bound that
            // ValidateEmotionData applies.
            styleDegreeMain = styleMin;
        }
    }

    public static class AzureEmotionData
    {
        /// <summary>
        /// Emotions missing from this table get the neutral defaults built in GetEmotionConfig.
        /// </summary>
        private static readonly Dictionary<LLMEmotion, AzureEmotionConfig> emotionConfigs = new()
        {
            [LLMEmotion.terrified] = new AzureEmotionConfig(
                emotion: LLMEmotion.terrified,
                volume: 100,
                rate: 0.95f,
                styleMax: 0.5f,
                styleMin: 0.3f
            ),
            [LLMEmotion.sad] = new AzureEmotionConfig(
                emotion: LLMEmotion.sad,
                volume: 100,
                rate: 1.1f,
                styleMax: 1.5f,
                styleMin: 0.5f
            ),
            [LLMEmotion.hopeful] = new AzureEmotionConfig(
                emotion: LLMEmotion.hopeful,
                volume: 100,
                rate: 1.0f,
                styleMax: 0.8f,
                styleMin: 0.3f
            ),
            [LLMEmotion.angry] = new AzureEmotionConfig(
                emotion: LLMEmotion.angry,
                volume: 100,
                rate: 0.9f,
                styleMax: 0.6f,
                styleMin: 0.3f
            ),
            [LLMEmotion.cheerful] = new AzureEmotionConfig(
                emotion: LLMEmotion.cheerful,
                volume: 100,
                rate: 1.2f,
                styleMax: 1.2f,
                styleMin: 0.4f
            ),
            [LLMEmotion.excited] = new AzureEmotionConfig(
                emotion: LLMEmotion.excited,
                volume: 100,
                rate: 1.3f,
                styleMax: 1.5f,
                styleMin: 0.6f
            ),
            [LLMEmotion.friendly] = new AzureEmotionConfig(
                emotion: LLMEmotion.friendly,
                volume: 100,
                rate: 1.1f,
                styleMax: 1.0f,
                styleMin: 0.4f
            ),
            [LLMEmotion.shouting] = new AzureEmotionConfig(
                emotion: LLMEmotion.shouting,
                volume: 100,
                rate: 1.4f,
                styleMax: 2.0f,
                styleMin: 1.0f
            ),
            [LLMEmotion.unfriendly] = new AzureEmotionConfig(
                emotion: LLMEmotion.unfriendly,
                volume: 100,
                rate: 0.8f,
                styleMax: 0.7f,
                styleMin: 0.3f
            ),
            [LLMEmotion.chat] = new AzureEmotionConfig(
                emotion: LLMEmotion.chat,
                volume: 100,
                rate: 1.0f,
                styleMax: 1.0f,
                styleMin: 0.5f
            )
        };

        /// <summary>
        /// For an emotion not in the table, returns rate 1.0, volume 100 and a style-degree range
        /// of 0.5 to 1.0.
        /// </summary>
        public static AzureEmotionConfig GetEmotionConfig(LLMEmotion emotion)
        {
            if (emotionConfigs.TryGetValue(emotion, out var config))
            {
                return config;
            }

            return new AzureEmotionConfig(
                emotion: emotion,
                volume: 100,
                rate: 1.0f,
                styleMax: 1.0f,
                styleMin: 0.5f
            );
        }

        /// <summary>
        /// Returns a new object and leaves the input unchanged; null input gives chat style, degree
        /// "1.0", volume 100 and rate "1.0". Trace: style "SAD", degree "2", volume 150 and rate
        /// "3" become "sad", "1.5" (sad's maximum), 100 and "2.0". With terrified, the default
        /// degree "1.0" from MapEmotionData is clamped to "0.5".
        /// </summary>
        public static AzureVoiceEmotionData ValidateEmotionData(AzureVoiceEmotionData inputData)
        {
            if (inputData == null)
            {
                UnityEngine.Debug.LogWarning("Input AzureVoiceEmotionData is null. Creating default data.");
                return CreateDefaultEmotionData();
            }

            var validData = new AzureVoiceEmotionData
            {
                // Preserve raw data and source
                rawData = inputData.rawData ?? string.Empty
            };

            // Validate and set style
            validData.style = ValidateStyle(inputData.style);

            // Get emotion config for validation
            if (Enum.TryParse<LLMEmotion>(validData.style, true, out var emotion))
            {
                var emotionConfig = GetEmotionConfig(emotion);

                // Validate numeric properties with emotion-specific defaults
                validData.styleDegree = ValidateStyleDegree(inputData.styleDegree, emotionConfig.styleDegreeMain, emotionConfig.styleDegreeMax);
                validData.volume = ValidateVolume(inputData.volume);
                validData.rate = ValidateRate(inputData.rate, emotionConfig.rate);
            }
            else
            {
                // Fallback validation without emotion config
                validData.styleDegree = ValidateStyleDegree(inputData.styleDegree, 0.1f, 2f);
                validData.volume = ValidateVolume(inputData.volume);
                validData.rate = ValidateRate(inputData.rate, 1f);
            }

            return validData;
        }

        private static AzureVoiceEmotionData CreateDefaultEmotionData()
        {
            return new AzureVoiceEmotionData
            {
                rawData = string.Empty,
                style = LLMEmotion.chat.ToString(),
                styleDegree = "1.0",
                volume = 100,
                rate = "1.0"
            };
        }

        /// <summary>
        /// Parsing ignores case and returns the enum's own spelling, so "Cheerful" becomes
        /// "cheerful"; blank or unknown styles become "chat".
        /// </summary>
        private static string ValidateStyle(string style)
        {
            if (string.IsNullOrWhiteSpace(style))
            {
                UnityEngine.Debug.LogWarning("Style is null or empty. Using default 'chat' emotion.");
                return LLMEmotion.chat.ToString();
            }

            // Validate against known LLMEmotion enum values
            if (Enum.TryParse<LLMEmotion>(style, true, out var emotion))
            {
                return emotion.ToString();
            }

            UnityEngine.Debug.LogWarning($"Invalid emotion style '{style}'. Using default 'chat' emotion.");
            return LLMEmotion.chat.ToString();
        }

        /// <summary>
        /// Blank or unparseable input returns "1.0" without clamping; a parsed value is clamped to
        /// [minValue, maxValue] and rounded to one decimal place.
        /// </summary>
        private static string ValidateStyleDegree(string styleDegree, float minValue, float maxValue)
        {
            if (string.IsNullOrWhiteSpace(styleDegree))
            {
                UnityEngine.Debug.LogWarning("StyleDegree is null or empty. Using default value.");
                return "1.0";
            }

            // NumberStyles.Float allows no thousands separator, so "1,5" fails here and falls back
            // to "1.0" rather than being read as 1.5.
            if (float.TryParse(styleDegree, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var degree))
            {
                var clampedDegree = Mathf.Clamp(degree, minValue, maxValue);

                // The tolerance means a warning is logged only when clamping actually moved the
                // value.
                if (Math.Abs(degree - clampedDegree) > 0.001f)
                {
                    UnityEngine.Debug.LogWarning($"StyleDegree '{styleDegree}' is out of range [{minValue}, {maxValue}]. Clamped to {clampedDegree}.");
                }

                return clampedDegree.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
            }

            UnityEngine.Debug.LogWarning($"Invalid styleDegree format '{styleDegree}'. Using default value.");
            return "1.0";
        }

        /// <summary>
        /// Clamping is the only check; 0 passes through here, though MapEmotionData has already
        /// turned 0 into 100.
        /// </summary>
        private static int ValidateVolume(int volume)
        {
            var clampedVolume = Mathf.Clamp(volume, 0, 100);

            if (volume != clampedVolume)
            {
                UnityEngine.Debug.LogWarning($"Volume '{volume}' is out of range [0, 100]. Clamped to {clampedVolume}.");
            }

            return clampedVolume;
        }

        /// <summary>
        /// Blank or unparseable rates fall back to the emotion's default, e.g. "1.3" for excited;
        /// parsed rates are clamped to 0.5–2.0, so "0.2" becomes "0.5".
        /// </summary>
        private static string ValidateRate(string rate, float emotionDefaultRate)
        {
            if (string.IsNullOrWhiteSpace(rate))
            {
                UnityEngine.Debug.LogWarning($"Rate is null or empty. Using emotion default '{emotionDefaultRate}'.");
                return emotionDefaultRate.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
            }

            if (float.TryParse(rate, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var rateValue))
            {
                var clampedRate = Mathf.Clamp(rateValue, 0.5f, 2.0f);

                if (Math.Abs(rateValue - clampedRate) > 0.001f)
                {
                    UnityEngine.Debug.LogWarning($"Rate '{rate}' is out of range [0.5, 2.0]. Clamped to {clampedRate}.");
                }

                return clampedRate.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
            }

            UnityEngine.Debug.LogWarning($"Invalid rate format '{rate}'. Using emotion default '{emotionDefaultRate}'.");
            return emotionDefaultRate.ToString("F1", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
