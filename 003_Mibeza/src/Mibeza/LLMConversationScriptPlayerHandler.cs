/*
 * Plays the scripted intro, termination or exit lines of an LLM-driven conversation, spoken by the
 * configured avatars in turn. SetData stores the config, Initialise checks it, and Run picks the
 * script by scriptType, plays one random localized part per avatar and then hands control back to
 * the scene's LLMConversationSequence. Every part is voiced fresh: GenerateTTSForSpeechPart
 * synthesizes audio, PlayPart bridges AnimationManager's coroutine into a Task, and each finished
 * line is added to the report transcript with its timing. Run ends by restoring the captions
 * screen and setting the state to Done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mibeza.Activities;
using Mibeza.Animation;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    public class LLMConversationScriptPlayerHandler : ActivityHandler
    {
        /// <summary>
        /// Assigned by SetData through a cast; Initialise and Run read it, so SetData must come
        /// first.
        /// </summary>
        public LLMConversationScriptPlayerConfig data;

        /// <summary>
        /// Suffixes for section IDs built as avatarName_suffix: a lone avatar uses solo, the first
        /// of several uses first (with the avatar count appended for intros), and the rest use
        /// default.
        /// </summary>
        private const string SOLO = "solo";
        private const string FIRST = "first";
        private const string DEFAULT = "default";

        // Captions are handled at script level, so tried to find captions screen here
        private CaptionsTarget captionScreen;

        /// <summary>
        /// Checks only the config's own IsValid; avatars and scripts are not looked up until Run.
        /// </summary>
        public override void Initialise()
        {
            if (!data.IsValid())
            {
                SetState(ActivityState.Failed);
                Debug.LogError("Data not set for prefab handler.");
                return;
            }

            SetState(ActivityState.Initialised);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; progress is reported only through
        /// SetState, from Running to Done.
        /// </summary>
        public override async void Run()
        {
            SetState(ActivityState.Running);

            // Run relies on an LLMConversationSequence being present in the scene: it reads
            // ExitRequested and calls back into it after each script type.
            var conversationSequence = FindObjectOfType<LLMConversationSequence>();

            if (AppSettings.CaptionsEnabled)
            {
                var captionsUI = ScriptTarget.Find("CaptionsUI");
                if (!captionsUI)
                {
                    Debug.LogError("Could not find captions UI.");
                }
                else
                {
                    // The as-cast leaves captionScreen null when the found target is not a
                    // CaptionsTarget, which the later checks treat like a missing screen.
                    captionScreen = captionsUI as CaptionsTarget;
                }

                if (!AppSettings.Features.VR && captionScreen)
                {
                    // Outside VR the captions move to a fixed 2D offset for this activity; the end
                    // of Run puts them back with ResetPositionToOriginal.
                    captionScreen.Adjust2DPosition(new Vector2(0, 155));
                }
            }

            // Yields once so the rest of Run continues as a later continuation rather than inside
            // the call that started it.
            await Task.Yield();

            // With no avatars customisation, or an empty list, no script plays and the sequence is
            // not notified; Run goes straight to cleanup and Done.
            var avatars = CustomisationsStorage.GetCurrentCustomisationValue<CharacterInfo[]>("avatars")?.ToList();
            if (avatars != null && avatars.Count != 0)
            {
                // Shuffling first makes the speaking order, and for Exit the single speaker,
                // random on each run.
                ListUtils.Shuffle(avatars);

                switch (data.scriptType)
                {
                    case LLMConversationScriptPlayerConfig.ScriptType.Intro:
                        data.llmConversationUI.UpdateButtonStates(false, false, true);
                        if (data.introScript)
                        {
                            var localizedIntroScript = GetLocalizedScript(data.introScript);
                            int count = 0;
                            foreach (var avatar in avatars)
                            {
                                // With three avatars the first speaks the section matching
                                // avatarName_first_3 and the other two avatarName_default; with
                                // one avatar it is avatarName_solo.
                                string typeOfScript = avatars.Count == 1 ? SOLO : (count == 0 ? $"{FIRST}_{avatars.Count}" : DEFAULT);
                                var randomPart = localizedIntroScript.GetSectionUsingPartialID($"{avatar.avatarName}_{typeOfScript}").GetRandomPart();
                                // Set before each part plays, so the session state names the
                                // avatar whose line follows.
                                Singleton<ScenarioManager>.Instance.currentSession.SetState("currentSpeaker", avatar.avatarName);
                                data.llmConversationUI.SetStatusText("dialog/llmConversationUI/player/intro");
                                await PlayPart(avatar, randomPart);
                                count++;
                            }
                        }

                        var llmConversationManager = ScenarioManager.Instance.CurrentScenario.llmRequestsData;
                        var conversation = llmConversationManager.GetConversation();
                        // Polls once per yield until the conversation's init response leaves
                        // Waiting or the sequence asks to exit, keeping the busy icon and status
                        // text shown meanwhile.
                        while (conversation.initPart.response.status == LLM.LLMResponseStatus.Waiting && !conversationSequence.ExitRequested)
                        {
                            data.llmConversationUI.UpdateIcon(true, ConversationActionType.Apicall);
                            data.llmConversationUI.SetStatusText("dialog/llmConversationUI/init");
                            await Task.Yield();
                        }

                        // A failed init reports the error and leaves the switch without clearing
                        // the icon or requesting the dynamic player; an exit request during the
                        // wait with a non-failed status still reaches RequestDynamicPlayer.
                        if (conversation.initPart.response.status == LLM.LLMResponseStatus.Failed)
                        {
                            conversationSequence.ConversationInitError();
                            break;
                        }
                        data.llmConversationUI.UpdateIcon(false, ConversationActionType.Apicall);
                        conversationSequence.RequestDynamicPlayer();
                        break;

                    case LLMConversationScriptPlayerConfig.ScriptType.Termination:
                        data.llmConversationUI.UpdateButtonStates(false, false, false);
                        if (data.terminationScript)
                        {
                            var localizedTerminationScript = GetLocalizedScript(data.terminationScript);
                            int count = 0;
                            foreach (var avatar in avatars)
                            {
                                // Unlike the intro, the first termination speaker's suffix carries
                                // no avatar count, giving avatarName_first.
                                string typeOfScript = avatars.Count == 1 ? SOLO : (count == 0 ? FIRST : DEFAULT);
                                var randomPart = localizedTerminationScript.GetSectionUsingPartialID($"{avatar.avatarName}_{typeOfScript}").GetRandomPart();
                                Singleton<ScenarioManager>.Instance.currentSession.SetState("currentSpeaker", avatar.avatarName);
                                data.llmConversationUI.SetStatusText("dialog/llmConversationUI/player/termination");
                                await PlayPart(avatar, randomPart);
                                count++;
                            }
                        }
                        conversationSequence.RequestExit();
                        break;

                    case LLMConversationScriptPlayerConfig.ScriptType.Exit:
                        data.llmConversationUI.UpdateButtonStates(false, false, false);
                        if (data.exitScript)
                        {
                            var localizedExitScript = GetLocalizedScript(data.exitScript);
                            // Only the first shuffled avatar speaks the exit line, using solo when
                            // it is the only avatar and default otherwise.
                            string typeOfScript = avatars.Count == 1 ? SOLO : DEFAULT;
                            var randomPart = localizedExitScript.GetSectionUsingPartialID($"{avatars[0].avatarName}_{typeOfScript}").GetRandomPart();
                            Singleton<ScenarioManager>.Instance.currentSession.SetState("currentSpeaker", avatars[0].avatarName);
                            data.llmConversationUI.SetStatusText("dialog/llmConversationUI/player/exit");
                            await PlayPart(avatars[0], randomPart);
                        }
                        conversationSequence.RequestExit();
                        break;
                }
            }

            // Runs on every path, including the empty-avatar case, so the captions are hidden and
            // moved back whenever a screen was found.
            if (captionScreen)
            {
                captionScreen.HideCaptions();
                captionScreen.ResetPositionToOriginal();
            }

            SetState(ActivityState.Done);
        }


        /// <summary>
        /// Measures wall-clock start and end around synthesis and playback, so the recorded span
        /// includes TTS time, while the duration argument is the clip length AnimationManager
        /// reports for the new part.
        /// </summary>
        async Task PlayPart(CharacterInfo avatar, SpeechPart randomPart)
        {
            DateTime start = DateTime.Now;

            var speechPartWithTTS = await GenerateTTSForSpeechPart(avatar, randomPart);
            await PlayPart(speechPartWithTTS);

            DateTime end = DateTime.Now;

            Singleton<ReportManager>.Instance.reportTranscript.AddTranscript
            (
                new Speaker(avatar.avatarID, avatar.avatarName),
                new Part
                (
                    start,
                    end,
                    Singleton<AnimationManager>.Instance.GetAudioClipForPart(speechPartWithTTS).length,
                    avatar.avatarID,
                    randomPart.transcript
                )
            );
        }

        /// <summary>
        /// Turns the coroutine into an awaitable Task; the result is always true and only marks
        /// completion.
        /// </summary>
        async Task<bool> PlayPart(SpeechPart speechPart)
        {
            var tcs = new TaskCompletionSource<bool>();
            StartCoroutine(WaitForAnimationManager(speechPart, tcs));
            await tcs.Task;
            return true;
        }

        IEnumerator WaitForAnimationManager(SpeechPart speechPart, TaskCompletionSource<bool> tcs)
        {
            // The coroutine waits for AnimationManager.PlayPart to finish before completing the
            // task, which resumes the awaiting PlayPart.
            yield return Singleton<AnimationManager>.Instance.PlayPart(speechPart, false);
            tcs.SetResult(true);
        }

        async Task<SpeechPart> GenerateTTSForSpeechPart(CharacterInfo avatar, SpeechPart originalPart)
        {
            AudioClip ttsClip = null;

            // Voices that TTSService supports are synthesized there in the current language; any
            // other voice ID is looked up as an Azure voice and synthesized through
            // TextToSpeechManager, both with the same chat emotion at intensity 1.0.
            if (TTSService.VoiceSupported(avatar.voiceID))
            {
                var emotionalParameters = new SerializableKeyValuePair[]
                {
                    new SerializableKeyValuePair("emotion", "chat"),
                    new SerializableKeyValuePair("intensity", "1.0")
                };

                // Generate new audio clip using the provided voice ID
                ttsClip = await TTSService.GenerateAudioClip(originalPart.transcript, avatar.voiceID, emotionalParameters, AppSettings.CurrentLanguageCode);
            }
            else
            {
                var voice = Voice.AzureTextToSpeech.GetAzureTTSVoiceById(avatar.voiceID);

                voice.emotionalParameter = TextToSpeechManager.Instance.BuildParam("chat", "1.0");

                var ttsData = await TextToSpeechManager.Instance.GetTTSData(originalPart.transcript, voice);

                // ttsData must begin with a standard WAV header.
                ttsClip = Audio.AudioUtility.ToAudioClip(ttsData, 0, "ScriptPlayerTTS");
            }

            //AudioClips cannot be serialized, so we're attempting to retrain the captions and animation data
            var speechPartWithTTS = new SpeechPart
            {
                id = originalPart.id,
                character = originalPart.character,
                transcript = originalPart.transcript,
                overlapTime = originalPart.overlapTime,
                captions = originalPart.captions ?? new List<SpeechPart.Caption> { new SpeechPart.Caption(originalPart.transcript, 0f) },
                animations = originalPart.animations,
                cameraInstructions = originalPart.cameraInstructions,
                triggers = originalPart.triggers,
                audioType = SpeechPart.AudioTypes.Reference
            };

            // The rebuilt part keeps the original's metadata, and a part without captions gets one
            // caption of the whole transcript at time 0. A clip from either TTS path replaces the
            // audio with a single entry for the current language; with no clip, the original audio
            // fields are copied back.
            if (ttsClip != null)
            {
                var scriptAudio = new SpeechPart.ScriptAudio
                {
                    clip = ttsClip,
                    languageCode = AppSettings.CurrentLanguageCode
                };
                speechPartWithTTS.scriptAudio = new List<SpeechPart.ScriptAudio> { scriptAudio };
            }
            else
            {
                Debug.LogWarning($"TTS generation failed for speech part {originalPart.id}, using original audio");

                speechPartWithTTS.scriptAudio = originalPart.scriptAudio;
                speechPartWithTTS.audioType = originalPart.audioType;
                speechPartWithTTS.parameteredAudio = originalPart.parameteredAudio;
            }

            return speechPartWithTTS;
        }

        /// <summary>
        /// Returns null for a null script; otherwise returns whatever Script.GetLocalisedVersion
        /// gives for the current language, logging which case applied. The warning fires only when
        /// the script has localized versions but none differs for this language.
        /// </summary>
        Script GetLocalizedScript(Script script)
        {
            if (script == null) 
                return null;

            var currentLanguage = AppSettings.CurrentLanguageCode;

            var localizedScript = Script.GetLocalisedVersion(currentLanguage, script);

            if (localizedScript != script)
            {
                Debug.Log($"Using localized script for language: {currentLanguage}");
                return localizedScript;
            }

            if (script.hasLocalisedVersion)
            {
                Debug.LogWarning($"No localized version found for language: {currentLanguage}, using default script");
            }

            return localizedScript;
        }

        public override void SetData(ActivityData data)
        {
            // Casts without a check, so passing another ActivityData type throws
            // InvalidCastException.
            this.data = (LLMConversationScriptPlayerConfig)data;
        }
    }
}
