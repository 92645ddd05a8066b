/*
 * Looks up a voice ID by character name and locale in a list serialized on a ScriptableObject
 * asset, scanning entries in order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza
{
    [System.Serializable]
    public class LocaleVoicePair
    {
        public string locale;
        public string voiceID;
    }
    [System.Serializable]
    public class AvatarVoicePair
    {
        public string character;         // e.g. "Nectarios"
        public LocaleVoicePair[] voiceID;
    }

    public class AvatarVoiceMapping : ScriptableObject
    {
        public List<AvatarVoicePair> voices;

        /// <summary>
        /// Returns the voice ID of the first pair whose locale matches exactly, searching every
        /// entry named exactly character in list order; locale defaults to "en".
        /// </summary>
        public string GetVoiceFor(string character, string locale = "en")
        {
            foreach (var v in voices)
            {
                if (v.character == character)
                {
                    foreach (var voice in v.voiceID)
                    {
                        if (voice.locale == locale)
                        {
                            return voice.voiceID;
                        }
                    }

                }
            }
            // An empty string means no match, including when the character exists but lacks the
            // locale.
            return "";
        }
    }
}
