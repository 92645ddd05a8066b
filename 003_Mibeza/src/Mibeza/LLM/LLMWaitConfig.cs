/*
 * Settings for the wait while an LLM reply is pending: a timeout, per-avatar animation, icon and
 * interjection choices, and a loading popup's ID and spawn time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMWaitConfig
    {
        public float timeout = 30;
        public AvatarWaitConfig[] avatarsConfigs;
        public string loadingPopupID = "dialog/llmProcessing";
        public float loadingPopupSpawnTime = 5;

        /// <summary>
        /// A constant shared by every config, so it cannot be set per avatar.
        /// </summary>
        public const string thinkingAnimationID = "thinking";

        [Serializable]
        public class AvatarWaitConfig
        {
            public string name;
            public bool playAnimations;
            public bool showThinkingIcon;
            public IconSide iconSide;
            public bool playInterjections;
            public List<RecordingData.InterjectionAudioData> interjectionAudioData = new List<RecordingData.InterjectionAudioData>();
        }

        public enum IconSide
        {
            Left,
            Right
        }
    }
}
