/*
 * Serializable data shapes for the voice catalogue. A bank holds profiles, each profile lists the
 * providers able to speak it, and a provider may carry a provider-specific config.
 * VoiceBankHandler builds these from spreadsheet rows and saves them as JSON.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections.Generic;

namespace Mibeza
{
    [Serializable]
    public class VoiceProfile
    {
        public string voiceKey;
        public AgeGroup ageRange;
        public Gender gender;

        public VoiceProvider[] providers;
        public string description;
    }

    [Serializable]
    public class VoiceProfileBank
    {
        public GoogleSheetSchema schema;

        public List<VoiceProfile> voices;

        /// <summary>
        /// Linear, case-insensitive search that returns the first profile with an equal key. When
        /// nothing matches, it logs an error and returns null.
        /// </summary>
        public VoiceProfile GetVoiceProfile(string voiceKey)
        {
            foreach (var voiceProfile in voices)
            {
                if (voiceProfile.voiceKey.ToLower() == voiceKey.ToLower())
                {
                    return voiceProfile;
                }
            }

            Debug.LogError($"Voice not found: {voiceKey}");
            return null;
        }
    }

    [Serializable]
    public class VoiceProvider
    {
        public string[] languages;
        public TTSProvider providerId;

        public string[] emotions;

        /// <summary>
        /// May hold a derived config such as AzureVoiceProviderConfig, and is null for providers
        /// without one.
        /// </summary>
        public VoiceProviderConfig config;
    }

    [Serializable]
    public class VoiceProviderConfig
    {
        public string configKey;
    }
}
