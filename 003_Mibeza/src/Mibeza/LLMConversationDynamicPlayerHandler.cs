/*
 * Speaks the LLM's reply messages through the matching avatars. Run walks the shared
 * LLMConversationSequence.messages array and keeps chat-type messages whose name matches a
 * customised avatar. For each one it reads text, emotion and intensity from optional JSON content,
 * makes audio through TTSService or an Azure fallback, and builds a one-caption SpeechPart. It
 * then awaits AnimationManager playback and logs a transcript entry. Reply and emotion fields are
 * reset once per Run, so a value not found in one message carries over to the next. Afterwards the
 * sequence is asked for the termination script or a new recording, and the shared exchange id is
 * incremented.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.App.Scripts.LLM;
using Mibeza.Activities;
using Mibeza.Animation;
using Mibeza.Avatars;
using Mibeza.LLM;
using Mibeza.Utility;
using Mibeza.Voice;
using static Mibeza.Voice.AzureTextToSpeech;
using UnityEngine;
using XNode;
using AudioUtility = Mibeza.Audio.AudioUtility;

namespace Mibeza
{
    public class LLMConversationDynamicPlayerHandler : ActivityHandler
    {
        public LLMConversationDynamicPlayerConfig data;
        /// <summary>
        /// reply, emotion, emotionIntensity and facialAnimationEmotion are per-message working
        /// state; SetDefaults restores these starting values at the start of each Run.
        /// </summary>
        private string reply = "";
        private LLMEmotion emotion = LLMEmotion.chat;
        private string emotionIntensity = "1";
        private Emotions facialAnimationEmotion = Emotions.Neutral;
        /// <summary>
        /// Gesture names chosen at random as the default body animation, picked by the avatar's
        /// gender in PrepareSpeechPart.
        /// </summary>
        private List<string> maleAnimations = new List<string>() { "gesticulate1", "gesticulate9", "questioning" };
        private List<string> femaleAnimations = new List<string>() { "gesticulate1", "gesticulate4", "questioning" };
        /// <summary>
        /// Found again on each PlayPart call while captions are enabled. If the lookup fails, the
        /// value from an earlier call stays in place.
        /// </summary>
        private CaptionsTarget captionScreen;

        public override void Initialise()
        {
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError(message: "Data not set for prefab handler.");
                return;
            }

            SetState(ActivityState.Initialised);
        }

        public override async void Run()
        {
            SetState(ActivityState.Running);
            SetDefaults();

            data.llmConversationUI.UpdateButtonStates(exit: false, action: false, helpMe: true);

            await Task.Yield();

            CharacterInfo[] avatars = CustomisationsStorage.GetCurrentCustomisationValue<CharacterInfo[]>("avatars");


            for (int i = 0; i < LLMConversationSequence.messages.Length; ++i)
            {
                LLMConversationMessage message = LLMConversationSequence.messages[i];
                // Messages with no name or no content are skipped entirely.
                if (!string.IsNullOrEmpty(message.name) && !string.IsNullOrEmpty(message.content))
                {
                    // The stored type must equal the lowercase enum name, for example "chat"; this
                    // comparison is case-sensitive.
                    if (message.messageType == LLMMessageType.chat.ToString().ToLower())
                    {
                        // Names match without regard to case. A message whose name has no avatar
                        // is skipped, so no audio or transcript is produced for it.
                        CharacterInfo characterInfo = avatars.FirstOrDefault(c => c.avatarName.ToLower() == message.name.ToLower());

                        if (characterInfo == null)
                        {
                            continue;
                        }

                        ScenarioManager.Instance.currentSession.SetState("currentSpeaker", characterInfo.avatarName);

                        data.llmConversationUI.SetStatusText("dialog/llmConversationUI/player/playing");

                        try
                        {
                            // Try to parse the string JSON
                            // Parsing the JSON string
                            Dictionary<string, string> dictionary = ParseJsonStringToDictionary(message.content);
                            if (dictionary != null)
                            {
                                // Extracting the values for the specified keys
                                (string responseFragment, string rawEm, string em) = ExtractValues(dictionary);

                                // An empty fragment falls back to the whole raw message content.
                                reply = string.IsNullOrEmpty(responseFragment) ? message.content : responseFragment;
                                if (!string.IsNullOrEmpty(rawEm))
                                {
                                    // A tone that does not parse as an LLMEmotion name becomes
                                    // chat_positive rather than keeping the previous emotion.
                                    emotion = System.Enum.TryParse(rawEm.ToLower(), out LLMEmotion emotionLlm) ? emotionLlm : LLMEmotion.chat_positive;
                                }

                                if (!string.IsNullOrEmpty(em))
                                {
                                    emotionIntensity = em;
                                }
                            }
                            else
                            {
                                reply = message.content;
                            }
                        }
                        catch
                        {
                            reply = message.content;
                        }

                        LLMAnimationMapping mapping = AnimationManager.Instance.llmAnimationMapping;
                        // Without an animation mapping the face is left unchanged instead of being
                        // set from the LLM emotion.
                        facialAnimationEmotion = mapping == null ? Emotions.NoChange : mapping.GetFacialByLLMEmotion(emotion);

                        AudioClip replyAudioClip = null;
                        // Both audio paths pass the same emotion name and intensity string.
                        // TTSService receives them as key/value parameters, and the Azure voice
                        // receives them through BuildParam.
                        if (TTSService.VoiceSupported(characterInfo.voiceID))
                        {
                            SerializableKeyValuePair[] parameters = new[]
                            {
                                new SerializableKeyValuePair("emotion", emotion.ToString()),
                                new SerializableKeyValuePair("intensity", emotionIntensity)
                            };
                            replyAudioClip = await TTSService.GenerateAudioClip(text: reply, voiceKey: characterInfo.voiceID, parameters, language: AppSettings.CurrentLanguageCode);
                        }
                        else
                        {
                            // Azure TTS Fallback
                            AzureTTSVoice azureTTSVoice = AzureTextToSpeech.GetAzureTTSVoiceById(characterInfo.voiceID);
                            azureTTSVoice.emotionalParameter = TextToSpeechManager.Instance.BuildParam(emotion.ToString(), emotionIntensity);
                            byte[] wavData = await TextToSpeechManager.Instance.GetTTSData(reply, azureTTSVoice);
                            // The Azure path returns raw WAV bytes, which are turned into a clip
                            // before playback.
                            replyAudioClip = AudioUtility.ToAudioClip(wavData, 0, "AzureTTS");
                        }

                        SpeechPart speechPart = PrepareSpeechPart(characterInfo, replyAudioClip);

                        // Wall-clock start and end bracket playback for the transcript. The
                        // duration recorded is the length of the clip that AnimationManager
                        // reports for the part.
                        System.DateTime start = System.DateTime.Now;
                        await PlayPart(speechPart);
                        System.DateTime end = System.DateTime.Now;

                        ReportManager.Instance.reportTranscript.AddTranscript(new Speaker(characterInfo.avatarID, characterInfo.avatarName), new Part(start, end, AnimationManager.Instance.GetAudioClipForPart(speechPart).length, characterInfo.avatarID, reply));
                    }
                }
            }

            // Start recording user if there is not any direction for script
            LLMConversationSequence conversationSequence = Object.FindObjectOfType<LLMConversationSequence>();

            // This static flag on the sequence decides between playing the termination script and
            // giving the turn back to the user.
            if (LLMConversationSequence.LLMTerminatedChat)
            {
                conversationSequence.RequestScriptedPlayer(LLMConversationScriptPlayerConfig.ScriptType.Termination);
            }
            else
            {
                conversationSequence.RequestRecord();
            }

            // The exchange id advances once per Run, after every message is played. SaveTips
            // stamps published tips with this id.
            LLMConversationSequence.currentExchangeId++;
            SetState(ActivityState.Done);
        }

        /// <summary>
        /// Builds a single-part script that shows the whole reply as one caption at time 0. It adds
        /// one avatar direction at time 0 that looks at "user" with the mapped facial emotion, and
        /// passes the generated clip as reference audio tagged with the current localisation
        /// language.
        /// </summary>
        private SpeechPart PrepareSpeechPart(CharacterInfo characterInfo, AudioClip audioClip)
        {
            SpeechPart part = new()
            {
                id = "dynamic_part",
                character = characterInfo.avatarName,
                captions = new List<SpeechPart.Caption>()
                {
                    new(reply, timing: 0),
                },
                animations = new List<AvatarDirection>(),
            };

            // Random.Range with int bounds excludes the maximum, so with three names the index is
            // 0, 1 or 2.
            string defaultName = AvatarManager.Instance.GetAvatar(characterInfo.avatarName).gender == Gender.Female ? femaleAnimations[Random.Range(0, femaleAnimations.Count)] : maleAnimations[Random.Range(0, maleAnimations.Count)];
            AvatarDirection avatarDirection = new AvatarDirection(part.character, defaultName, lookAt: "user", emotion: facialAnimationEmotion, stance: Stances.NoChange);
            avatarDirection.timeCode = 0f;
            avatarDirection.attractAvatarsAttention = false;
            part.animations.Add(avatarDirection);
            part.audioType = SpeechPart.AudioTypes.Reference;
            SpeechPart.ScriptAudio scriptAudio = new SpeechPart.ScriptAudio();
            scriptAudio.clip = audioClip;
            scriptAudio.languageCode = I2.Loc.LocalizationManager.CurrentLanguageCode;
            part.scriptAudio = new List<SpeechPart.ScriptAudio>() { scriptAudio };

            return part;
        }

        /// <summary>
        /// Turns the coroutine-based AnimationManager playback into an awaitable task through a
        /// TaskCompletionSource, and always returns true. In non-VR mode captions are shifted up
        /// 155 units for the part and then hidden and moved back.
        /// </summary>
        private async Task<bool> PlayPart(SpeechPart speechPart)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            if (AppSettings.CaptionsEnabled)
            {
                ScriptTarget target = ScriptTarget.Find(name: "CaptionsUI");

                if (!target)
                {
                    Debug.LogError(message: "Could not find captions UI.");
                }
                else
                {
                    captionScreen = target as CaptionsTarget;
                }

                // The caption offset applies only outside VR and only when a caption screen is
                // known.
                if (AppSettings.Features.VR == false && captionScreen)
                {
                    captionScreen.Adjust2DPosition(new Vector2(0f, 155f));
                }
            }

            StartCoroutine(WaitForAnimationManager(speechPart, tcs));
            await tcs.Task;

            // Cleanup runs whenever a caption screen is known, even if captions were off for this
            // part.
            if (captionScreen)
            {
                captionScreen.HideCaptions();
                captionScreen.ResetPositionToOriginal();
            }

            return true;
        }

        /// <summary>
        /// Waits on whatever AnimationManager.PlayPart returns, then completes the task that
        /// PlayPart is awaiting.
        /// </summary>
        private System.Collections.IEnumerator WaitForAnimationManager(SpeechPart speechPart, TaskCompletionSource<bool> tcs)
        {
            yield return AnimationManager.Instance.PlayPart(speechPart);
            tcs.SetResult(true);
        }

        /// <summary>
        /// Returns null after logging when the input is not a JSON object of string values, which
        /// the caller treats as plain text.
        /// </summary>
        private Dictionary<string, string> ParseJsonStringToDictionary(string input)
        {
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(input);
            }
            catch (Newtonsoft.Json.JsonException ex)
            {
                Debug.LogError("Error parsing the JSON input: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the message, the lowercased tone and the intensity, with defaults of the current
        /// reply field, "chat" and "1". For example, {"message":"Hi","emotional_tone":"Happy"}
        /// gives ("Hi", "happy", "1").
        /// </summary>
        private (string, string, string) ExtractValues(Dictionary<string, string> dictionary)
        {
            string responseFragment = dictionary.TryGetValue(data.MESSAGE, out string message) ? message : reply;
            string em = dictionary.TryGetValue(data.EMOTIONAL_TONE, out string emotion) ? emotion.ToLower() : LLMEmotion.chat.ToString();
            string emotionI = dictionary.TryGetValue(data.EMOTIONAL_INTESITY, out string emotionIntensity) ? emotionIntensity : "1";
            
            return (responseFragment, em, emotionI);
        }

        private void SetDefaults()
        {
            reply = "";
            emotion = LLMEmotion.chat;
            emotionIntensity = "1";
            facialAnimationEmotion = Emotions.Neutral;
        }

        public override void SetData(ActivityData data)
        {
            this.data = (LLMConversationDynamicPlayerConfig)data;
        }
    }
}
