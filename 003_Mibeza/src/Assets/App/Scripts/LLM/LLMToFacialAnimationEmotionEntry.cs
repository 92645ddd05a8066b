/*
 * Serializable pair that links one LLMEmotion to an avatar Emotions value; a default entry pairs
 * angry with NoChange, since both are the zero members.
 */
using System;
using Mibeza.Avatars;

namespace Assets.App.Scripts.LLM
{
    [Serializable]
    public struct LLMToFacialAnimationEmotionEntry
    {
        public LLMEmotion llmEmotion;
        public Emotions facialEmotion;
    }
}
