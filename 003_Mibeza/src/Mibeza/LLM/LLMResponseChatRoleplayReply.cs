/*
 * Handles a roleplay reply whose text is itself a JSON object. ReceiveResponse copies error,
 * chatId and the raw reply string, or on failure sets status to Failed, reports to the dashboard
 * and logs the context. SaveResponse parses the reply into a string dictionary and takes the
 * message, tone and intensity from it. It falls back to a localised default message when the text
 * can't be used, maps the emotion to a facial animation, and writes the results to session state.
 */
using System;
using Assets.App.Scripts.LLM;
using Mibeza.Avatars;
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;
using Mibeza.Animation;
using System.Collections.Generic;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMResponseChatRoleplayReply : LLMChatResponseData
    {
        private const string defaultAvatarReplyLocalisationID = "errors/llm/chat/defaultResponse";
        [ReadOnly] public string reply;
        [ReadOnly] public LLMEmotion emotion;
        [ReadOnly] public string emotionIntensity;
        [ReadOnly] public Emotions facialAnimationEmotion;

        /// <summary>
        /// The defaults of chat and "1" carry through to session state when the reply has no tone
        /// or intensity keys.
        /// </summary>
        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            error = new LLMError();
            chatId = "";
            reply = "";
            emotion = LLMEmotion.chat;
            emotionIntensity = "1";
            facialAnimationEmotion = Emotions.NoChange;
        }

        /// <summary>
        /// Must run after ReceiveResponse, because it replaces reply with the extracted message.
        /// </summary>
        public override void SaveResponse(string requestID)
        {
            string defaultAvatarReplyText = Localisation.GetText(defaultAvatarReplyLocalisationID, true);
            // Example: {"message":"Hi","emotional_tone":"Calm","emotional_intensity":"2"} gives
            // reply "Hi" and emotionIntensity "2". emotion is set from "calm" if LLMEmotion has
            // that member, and to chat otherwise.
            Dictionary<string, string> parsedReplyDict = ParseJsonStringToDictionary(reply);
            if (parsedReplyDict != null)
            {
                (
                    string replyMsg,
                    string emotionTone,
                    string intensity
                ) = ExtractInfoFromDict(parsedReplyDict);

                reply = string.IsNullOrEmpty(replyMsg) ? defaultAvatarReplyText : replyMsg;
                if (!string.IsNullOrEmpty(emotionTone))
                {
                    // Enum.TryParse is case-sensitive here, which is why the tone was lowercased
                    // earlier. An unrecognised tone resets emotion to chat, while an empty tone
                    // leaves emotion unchanged.
                    emotion = Enum.TryParse(emotionTone, out LLMEmotion parsedEmotion)
                                ? parsedEmotion
                                : LLMEmotion.chat;
                }

                if (!string.IsNullOrEmpty(intensity))
                {
                    emotionIntensity = intensity;
                }
            }
            else if (reply.Contains('{') || reply.Contains('}') || string.IsNullOrEmpty(reply))
            {
                // Reached when parsing failed and the text is empty or contains a brace. Plain
                // text such as Hello there also fails to parse, but it is kept as the reply.
                reply = defaultAvatarReplyText; // the json is broken
            }
            LLMAnimationMapping animationMap = Singleton<AnimationManager>.Instance.llmAnimationMapping;
            facialAnimationEmotion = (animationMap == null) ? Emotions.NoChange : animationMap.GetFacialByLLMEmotion(emotion);

            // These keys carry no request ID, so each reply replaces the previous reply's values.
            ScenarioManager.Instance.currentSession.SetState("chat_reply", reply);
            ScenarioManager.Instance.currentSession.SetState("chatId", chatId);
            ScenarioManager.Instance.currentSession.SetState("ROLEPLAY_VOICE_EMOTION_STATE", emotion.ToString());
            ScenarioManager.Instance.currentSession.SetState("ROLEPLAY_VOICE_EMOTIONAL_INTENSITY_STATE", emotionIntensity);
            ScenarioManager.Instance.currentSession.SetState("LLM_GENERATED_FACIAL_EMOTION_STATE", facialAnimationEmotion.ToString());
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            try
            {
                LLMResponseChatRoleplayReply responseData = JsonConvert.DeserializeObject<LLMResponseChatRoleplayReply>(response.Text);
                status = LLMResponseStatus.Success;
                error = responseData.error;
                chatId = responseData.chatId;
                reply = responseData.reply;

            }
            catch (Exception ex)
            {
                // reply and chatId keep their previous values on failure.
                status = LLMResponseStatus.Failed;
                LLMManager.SendDashboardError(GetType().Name, ex.StackTrace);
                Debug.LogError($"{ex}, Failed to deserialise LLM response, current module: {ScenarioManager.Instance.CurrentScenario.ID}, current graph: {StepSequencer.Instance.currentGraph.name}, current step: {StepSequencer.Instance.CurrentStep.name}");
            }
        }

        #region Json Helpers
        /// <summary>
        /// Only JsonException is caught and turned into null, which SaveResponse treats as broken
        /// JSON; other exception types propagate.
        /// </summary>
        private Dictionary<string, string> ParseJsonStringToDictionary(string text)
        {
            try
            {
                Dictionary<string, string> parsedReplyDict = 
                                JsonConvert.DeserializeObject<Dictionary<string, string>>(text);
                return parsedReplyDict;
            }
            catch (JsonException e)
            {
                Debug.LogError("Error parsing the JSON input: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Each missing key becomes an empty string. A missing message is logged as an error, a
        /// missing tone or intensity only as a warning, and SaveResponse replaces empty values with
        /// its defaults.
        /// </summary>
        private (string message,
            string emotionalTone,
            string emotionalIntensity
        ) ExtractInfoFromDict(Dictionary<string, string> parsedReplyDict)
        {
            string message = parsedReplyDict.TryGetValue("message", out var msg)
                ? msg
                : LogMissingKey("message");

            string emotionalTone = parsedReplyDict.TryGetValue("emotional_tone", out var tone)
                ? tone.ToLower()
                : LogMissingKey("emotional_tone", isWarning: true);

            string emotionalIntensity = parsedReplyDict.TryGetValue("emotional_intensity", out var intensity)
                ? intensity
                : LogMissingKey("emotional_intensity", isWarning: true);

            return (message, emotionalTone, emotionalIntensity);
        }

        /// <summary>
        /// Always returns string.Empty, so it can serve as the fallback branch of each lookup.
        /// </summary>
        private string LogMissingKey(string key, bool isWarning = false)
        {
            if (isWarning)
            {
                Debug.LogWarning($"{key} key not found in parsed dictionary.");
            }
            else
            {
                Debug.LogError($"{key} key not found in parsed dictionary.");
            }
            return string.Empty;
        }

        #endregion
    }
}
