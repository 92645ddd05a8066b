using System;
using System.Collections;
using UnityEngine;
using Mibeza.Avatars;
using Mibeza.Audio;
using Mibeza.Utility;
using UnityEngine.Audio;
using UnityEngine.Animations;
using Avatar = Mibeza.Avatars.Avatar;

namespace Mibeza.Animation
{
	/// <summary>
	/// Manages playing the script animations.
	/// </summary>
	public class AnimationManager : Singleton<AnimationManager>
	{
		/// <summary>
		/// The LLMAnimationMapping object in the scene for LLM generated gestures.
		/// </summary>
		public Assets.App.Scripts.LLM.LLMAnimationMapping llmAnimationMapping;

		/// <summary>
		/// The animation set to use for female characters missing a specified animation set in the script.
		/// </summary>
		/// <remarks>
		/// This may be set in the editor.
		/// </remarks>
		public AvatarAnimationSet femaleFallbackSet;

		/// <summary>
		/// The animation set to use for male characters missing a specified animation set in the script.
		/// </summary>
		/// <remarks>
		/// This may be set in the editor.
		/// </remarks>
		public AvatarAnimationSet maleFallbackSet;

		private Avatar speakingAvatar;
		private AudioSource speakingSource;

		private bool interrupted;

		private float playTime;

		/// <summary>
		/// The time at which the "go back to idle animation" will start being played. Setting animations after this time point will cause the go idle transition to stop in the middle.
		/// </summary>
		/// <remarks>
		/// When playing scripts that contain animations for start times less than 1 second, it may be necessary to add an animation at the description's start time that plays the "idle" animation so as to override the "go back to idle" method.
		/// </remarks>
		const float GO_BACK_START_TIME = 1f;
		
		/// <summary>
		/// The token to allow interruption and resuming of a Task when playing a ScriptSection.
		/// </summary>
		private CoroutineTask playTask;
		
		readonly string PauseClipID = "PAUSE";

		/// <summary>
		/// Interrupts the script animations currently playing.
		/// </summary>
		public void Interrupt()
		{
			playTime = 0;
			if (speakingAvatar != null)
			{
				speakingAvatar.Say(null);
			}
			interrupted = true;
			HideCaptions(false);
		}

		/// <summary>
		/// Gets the time played so far when the script is playing its animations and audio.
		/// </summary>
		public float CurrentPlayTime => playTime;

		/// <summary>
		/// Gets the AudioClip for the SpeechPart.
		/// </summary>
		/// <remarks>
		/// Use this to implement your own animation playback system instead of using PlaySection and PlayPart. The audio clip must then be started by calling the Audio Source's Play method when the CurrentPlayTime is greater than SpeechPart.Animations.TimeCode (which creates an overlapping voice which some developers may prefer).
		/// </remarks>
		public AudioClip GetAudioClipForPart(SpeechPart part, Action<AudioClip, float> onComplete = null)
		{
			// An id such as "PAUSE2.5" is a silent gap of 2.5 seconds with no clip. A bare "PAUSE"
			// or an unparsable suffix gives 0, because TryParse overwrites the 0.1 default on
			// failure.
			if (part.id.StartsWith(PauseClipID))
			{
				float pauseLength = 0.1f;
				float.TryParse(part.id.Substring(PauseClipID.Length), out pauseLength);

				onComplete?.Invoke(null, pauseLength);
				return null;
			}
			
			Scenario currentScenario = ScenarioManager.Instance.CurrentScenario;
			string[] supportedLocales = ScenarioManager.Instance.GetUnitInfoByID(currentScenario.ID)
				.supportedLocales;

			string targetLang = AppSettings.CurrentLanguageCode;
			// If the user's language is not supported, the unit's first supported locale is used,
			// so supportedLocales must have at least one entry.
			if (Array.Exists(supportedLocales, element => element == targetLang) == false)
			{
				targetLang = supportedLocales[0];
			}
			
			AudioClip audio = null;

			if (part.audioType == SpeechPart.AudioTypes.Reference)
			{
				// If several entries share the language, the last one wins.
				foreach (var sa in part.scriptAudio)
				{
					if (sa.languageCode == targetLang)
					{
						audio = sa.clip;
					}
				}

				if (!audio)//if there was no audio found for the target language, load the first audio language as a backup
				{
					// This requires at least one scriptAudio entry.
					audio = part.scriptAudio[0]?.clip; 
				}
				
			}

			// Here the part id is a Mustache template rendered against the session states. Only
			// the entry whose param equals the result is used, and it gets no first-language
			// fallback.
			if (part.audioType == SpeechPart.AudioTypes.Parameter)
			{
				foreach (var pa in part.parameteredAudio)
				{
					if (pa.param == Mustache.Replace(part.id, ScenarioManager.Instance.currentSession.GetStates()))
					{
						foreach (var sa in pa.referencedAudio)
						{
							if (sa.languageCode == targetLang)
							{
								audio = sa.clip;	
							}
						}
					}
				}			
			}

			if (!audio)
			{
				// The warning clip stands in so the part still has a length and playback can
				// continue.
				audio = Resources.Load<AudioClip>("missing_audio_warning");
				Debug.LogError("Missing audio file for:" + part.id);
			}

			if (audio)
			{
				// The callback runs before this method returns, so the caller has its clip and
				// length synchronously.
				onComplete?.Invoke(audio, audio.length);
				return audio;
			}
			
			return null;
		}

		public void Stop()
		{
			// This stops the part and puts the avatar to idle. It does not stop a prop's audio
			// source or hide captions.
			if (playTask != null && playTask.Running)
			{
				playTask.Stop();
			}
			
			if (speakingAvatar != null)
			{
				speakingAvatar.SetToIdleAnimation();
			}
		}
		
		public bool LeaveEarly { get; set; }
		
		/// <summary> A delegate used to trigger some logic when a script part starts.
		/// </summary>
		public Action<string> OnSpeechPartChange;

		/// <summary>
		/// Plays a set of animations based on a section of the script.
		/// </summary>
		/// <param name="scriptSection">
		/// The ScriptSection to play.
		/// </param>
		/// <param name="onPartChange">
		/// An optional method to be called when the current script section changes.
		/// </param>
		/// <returns>
		/// Returns the IEnumerator to pass to StartCoroutine to play the script
		/// </returns>
		/// <example>
		/// <code>
		/// AnimationManager.Instance.StartCoroutine(AnimationManager.Instance.PlaySection(sections[0], (SpeechPart part) =>
		/// {
		/// 		Debug.Log("Reached part with id: " + part.ID);
		/// }
		/// </code>
		/// </example>
		public IEnumerator PlaySection(ScriptSection scriptSection, Action<SpeechPart> onPartChange = null, int partStartIndex = 0, float partStartTime = 0f)
		{
			// These flags are set by ControlRequest and consumed once per frame by the wait loop
			// below.
			bool forward = false;
			bool rewind = false;

			int partIndex = 0;
		
			int lastSkippedPartIndex = partStartIndex;

			bool developerMode = ConfigManager.GetBool("developerMode", false);
			
			int maxPartReached = partStartIndex;

			suppressCaptions = false;
			bool wasCaptionDisplayOn = false;
			if (EnableProgressionControls)
			{
				// The previous lock state is saved here and restored when the section finishes.
				wasCaptionDisplayOn = UIInput.lockUIPresses;
				UIInput.lockUIPresses = false;//enables pressing any A button to forward the script as well such as the PTT button

				ShortcutController.OnShortcutRequest += ControlRequest;
			}
			
			bool shouldEndSectionEarly = false;
			
			while (lastSkippedPartIndex < scriptSection.parts.Length)
			{
				var part = scriptSection.parts[lastSkippedPartIndex];

				onPartChange?.Invoke(part);
				
				partIndex = lastSkippedPartIndex + 1;

				if (playTask != null && playTask.Running)
				{
					playTask.Stop();
				}
				playTask = new CoroutineTask(PlayPart(part, true, null, partStartTime, false));
				// A start time applies only to the first part played. Later parts and replays
				// start at 0.
				partStartTime = 0f; 
				
				// With LeaveEarly, the section ends as soon as the last part starts, and that part
				// keeps running on its own task. suppressCaptions is then set so it shows no
				// captions.
				shouldEndSectionEarly = LeaveEarly && lastSkippedPartIndex == scriptSection.parts.Length-1;
				
				while (playTask.Running && shouldEndSectionEarly == false)
				{
					if (forward)
					{
						if (speakingAvatar != null)
						{
							speakingAvatar.Say(null);
						}

						if (speakingSource != null)
						{
							speakingSource.Stop();
						}

						yield return null;
						
						playTask.Stop();
						forward = false;
						playTime = 0f;
						break;
					}
					if (rewind)
					{
						//if the rewind button was pressed after the animations were one second in, rewind to the beginning of the part instead
						//this makes it so you don't accidentally skip to the previous script when you press "A" first to stop the info text.
						if (speakingAvatar != null)
						{
							speakingAvatar.Say(null);
						}
						
						if (speakingSource != null)
						{
							speakingSource.Stop();
						}
						
						yield return null;
						
						playTask.Stop();
						rewind = false;
						// A rewind more than 1 s into a part restarts that part, otherwise it goes
						// to the previous one. For example, at 1.5 s into part 3 it replays part
						// 3, and at 0.4 s it goes to part 2. Part 0 never goes lower.
						partIndex = playTime > GO_BACK_START_TIME ? lastSkippedPartIndex : lastSkippedPartIndex - 1;
						if (partIndex < 0)
						{
							partIndex = 0;
						}
						playTime = 0f;
						break;
					}

					yield return null;
				}

				lastSkippedPartIndex = partIndex;
				if (lastSkippedPartIndex > maxPartReached)
				{
					maxPartReached = lastSkippedPartIndex;
				}


				// An Interrupt ends the whole section after the current part, not just the part.
				if (interrupted)
					break;
			}

			currentPart = null;
			
			suppressCaptions = shouldEndSectionEarly;

			if (EnableProgressionControls)
			{
				UIInput.lockUIPresses = wasCaptionDisplayOn;
				ShortcutController.OnShortcutRequest -= ControlRequest;
			}

			HideCaptions();

			OnSectionFinishPlaying?.Invoke();

			void ControlRequest(ShortcutController.ControlEvent x)
			{
				// Every shortcut event rewrites both flags, so any other event arriving before the
				// next frame cancels a pending rewind or forward.
				rewind = x == ShortcutController.ControlEvent.Rewind;
				forward = x == ShortcutController.ControlEvent.FastForward;
			}
		}

		public bool EnableProgressionControls { get; set; } = true;
		
		public Action OnSectionFinishPlaying;

		private bool previousCaptionWasAlwaysShow;
		private void HideCaptions(bool force = false)
		{
			// Unless forced, captions are hidden only when the captions setting is on. Always-show
			// captions therefore need force.
			if (AppSettings.CaptionsEnabled || force)
			{
				ScriptTarget target = ScriptTarget.Find("CaptionsUI");
				if (!target)
				{
					Debug.LogError("Could not find captions UI.");
					return;
				}

				CaptionsTarget captionTarget = target as CaptionsTarget;
				if (captionTarget)
				{
					captionTarget.HideCaptions();
				}
			}
		}

		/// <summary>
		/// The string ID of the unlocked script section currently being played.
		/// </summary>
		[NonSerialized] public string currentSpeechID;
		
		/// <summary>
		/// The currently playing scripted speech part. Used to tell what body language line or other script element is currently playing.
		/// </summary>
		[NonSerialized] public SpeechPart currentPart;
		
		/// <summary>
		/// Plays all animations within a SpeechPart.
		/// </summary>
		/// <param name="part">
		/// The SpeechPart to play animations for.
		/// </param>
		/// <param name="context">
		/// An optional ScriptSection the part is part of. This is used to go back and get data typically for replaying specific clips in a scenario.
		/// </param>
		/// <param name="fromTime">
		/// The relative time in the part to start.
		/// </param>
		/// <returns> 
		/// Returns an IEnumberator to use with StartCoroutine.
		/// </returns>
		/// <example>
		/// <code>
		/// AnimationManager.Instance.StartCoroutine(AnimationManager.Instance.PlayPart(sectionA.parts[0]));
		/// </code>
		/// </example>
		public IEnumerator PlayPart(SpeechPart part, bool allowCameraMovement = true, ScriptSection context = null, float fromTime = 0f, bool enableFastForward = false)
		{
			if (enableFastForward)
			{
				// This subscription is removed only when the loop below exits normally.
				ShortcutController.OnShortcutRequest += Forward;
			}
			
			bool forwardRequest = false;
			void Forward(ShortcutController.ControlEvent x)
			{
				forwardRequest = x == ShortcutController.ControlEvent.FastForward;
			}
			
			if (OnSpeechPartChange != null)
			{
				OnSpeechPartChange(part.id);
			}
			
			currentSpeechID = part.id;
			currentPart = part;
			// This clears any earlier Interrupt so the new part can play.
			interrupted = false;
			if (debugOutput)
				Debug.Log("Playing " + part.character + "'s " + part.id + " part from section " + context?.ID);

			if (string.IsNullOrEmpty(part.character) == false)
			{
				// The character is tried as an avatar first, then as a loaded prop with an
				// AudioSource.
				speakingAvatar = AvatarManager.Instance.GetAvatar(part.character, true);

				if (!speakingAvatar)
				{
					// check it's a prop
					if (debugOutput)
						Debug.Log("Character is not an avatar, looking for character as a prop");
					var environmentManager = EnvironmentManager.Instance; 
					if (environmentManager.FindLoadedProp(part.character).GetComponent<AudioSource>() != null)
					{
						speakingSource = environmentManager.FindLoadedProp(part.character).GetComponent<AudioSource>();
					}
					else
					{
						if (debugOutput)
							Debug.LogError("Character is not a prop or avatar in the scene or doesn't have an audio source attached");
					}
				}
			}
			else
			{
				speakingAvatar = null;
			}

			float clipLength = 0f;
			bool audioReady = false;

			GetAudioClipForPart(part, (clip, length) =>
			{
				// A pause part has no clip. Its length is the pause duration and the avatar is
				// silenced.
				if (!clip)
				{
					clipLength = length;
					audioReady = true;
					if (speakingAvatar)
					{
						speakingAvatar.Say(null);
					}

					return;
				}

				// The lookup covers only scriptAudio, so clips chosen from parameteredAudio never
				// get an alternative mixer group.
				SpeechPart.ScriptAudio scriptAudio = part.scriptAudio.Find(sa => sa.clip == clip);

				if (speakingAvatar)
				{
					AudioMixerGroup originaltOutputGroup = speakingAvatar.voiceSource.outputAudioMixerGroup;
					
					if (scriptAudio != null && scriptAudio.hasAlternativeMixerGroup)
					{
						SetAudioMixerGroup(speakingAvatar.voiceSource, scriptAudio);
						speakingAvatar.Say(clip);
						// The source's original mixer group is restored once the clip stops
						// playing.
						StartCoroutine(ResetAudioSourceAfterPlayCR(speakingAvatar.voiceSource, originaltOutputGroup));
					}
					else
					{
						speakingAvatar.Say(clip);
					}
				}
				else if (speakingSource)
				{
					AudioMixerGroup originaltOutputGroup = speakingSource.outputAudioMixerGroup;
					
					if (scriptAudio != null && scriptAudio.hasAlternativeMixerGroup)
					{
						SetAudioMixerGroup(speakingSource, scriptAudio);
						speakingSource.clip = clip;
						speakingSource.Play();
						StartCoroutine(ResetAudioSourceAfterPlayCR(speakingSource, originaltOutputGroup));
					}
					else
					{
						speakingSource.clip = clip;
						speakingSource.Play();
					}
				}

				audioReady = true;
				clipLength = clip.length;
			});

			// wait until we have our actual clip
			yield return new WaitWhile(() => !audioReady);

			int animationIndex = 0;
			int triggerIndex = 0;
			int captionIndex = 0;
			int cameraInstructionIndex = 0;
			// Each index ends on the first entry later than fromTime. With times 0, 2 and 5 and
			// fromTime 3, the entry at 5 comes next. If no entry is later, the index stays on the
			// last one, so it fires at once.
			if (fromTime > 0f)
			{
				for (int i = 0; part.animations != null && i < part.animations.Count; i++)
				{
					animationIndex = i;
					if (part.animations[i].timeCode > fromTime)
					{
						break;
					}
				}
				
				for (int i = 0; part.triggers != null && i < part.triggers.Count; i++)
				{
					triggerIndex = i;
					if (part.triggers[i].timeCode > fromTime)
					{
						break;
					}
				}
				
				for (int i = 0; part.captions != null && i < part.captions.Count; i++)
				{
					captionIndex = i;
					if (part.captions[i].timeCode > fromTime)
					{
						break;
					}
				}
				
				for (int i = 0; part.cameraInstructions != null && i < part.cameraInstructions.Count; i++)
				{
					cameraInstructionIndex = i;
					if (part.cameraInstructions[i].timeCode > fromTime)
					{
						break;
					}
				}
			}
			
			// no specified anims, just idle
			if (part.animations == null || (part.animations.Count == 0 && speakingAvatar))
			{
				// With no directions, the avatar gets the default direction for the whole clip.
				AvatarDirection.Play(speakingAvatar, AvatarDirection.defaultDirection, clipLength);
			}

			playTime = fromTime;
			if (speakingAvatar != null)
			{
				// Only an avatar's voice is seeked. A prop's source restarts from 0.
				speakingAvatar.voiceSource.time = fromTime;
			}

			while (true)
			{
				if (forwardRequest)
				{
					if (speakingAvatar != null)
					{
						speakingAvatar.Say(null);
					}

					if (speakingSource != null)
					{
						speakingSource.Stop();
					}

					yield return null;

					forwardRequest = false;
					playTime = 0f;
					HideCaptions();
					break;
				}

				// play the animations
				if (part.animations != null) // in the past, animations were null if there were none
				{
					// Every direction that is due fires in the same frame, so a seek or a long
					// frame catches up on all of them.
					while (part.animations.Count > animationIndex && part.animations[animationIndex].timeCode <= playTime)
					{
						AvatarDirection direction = part.animations[animationIndex];
						if (string.IsNullOrEmpty(direction.animation))
						{
							// This writes "idle" back into the part's stored direction.
							direction.animation = "idle";
						}

						Avatar subject = string.IsNullOrEmpty(direction.subject) ? 
							speakingAvatar : 
							AvatarManager.Instance.GetAvatar(direction.subject, false);

						if (context != null)
						{
							direction = AvatarDirection.FixUpAvatarDirectionForReplays(context, direction);
						}

						if (subject)
						{
							//the wait is included if the avatar playing animations is also the one playing the speech to prevent animations bleeding into the next speech part
							AvatarDirection.Play(subject, direction, subject == speakingAvatar ? clipLength - playTime: 0);
						}
						else
						{
							ScriptTarget target = ScriptTarget.Find(direction.subject);
							if (!target)
							{
								Debug.LogError("Could not find target : " + direction.subject);
							}
							else
							{
								Avatar avatar = target as Avatar;
								if (avatar)
								{
									AvatarDirection.Play(avatar, direction, clipLength);
								}
							}
						}

						animationIndex++;
					}
				}
				
				// Camera moves are skipped in VR, and at most one fires per frame.
				if (!AppSettings.Features.VR &&	allowCameraMovement && 
				    part.cameraInstructions != null && 
				    part.cameraInstructions.Count > cameraInstructionIndex && 
				    part.cameraInstructions[cameraInstructionIndex].timeCode <= playTime)
				{
					CameraInstruction cameraInstruction = part.cameraInstructions[cameraInstructionIndex]; 
					CameraDirector.Instance.PlayCameraInstruction(cameraInstruction);
					
					cameraInstructionIndex++;
				}

				if (part.triggers != null)
				{
					while (part.triggers.Count > triggerIndex && part.triggers[triggerIndex].timeCode <= playTime)
					{
						TriggerManager.InitTrigger(part.triggers[triggerIndex]);

						triggerIndex++;
					}
				}


				bool captionsListExists = part.captions != null;
				bool captionIsAlwaysShow = captionsListExists && captionIndex < part.captions.Count && part.captions[captionIndex] != null && part.captions[captionIndex].alwaysShow;
				
				// Parsed as (enabled && !suppressed && list exists) || alwaysShow || previous
				// alwaysShow. Always-show captions therefore display even with captions off.
				bool displayNeedsToBeUpdated = (AppSettings.CaptionsEnabled && !suppressCaptions) && captionsListExists || captionIsAlwaysShow || previousCaptionWasAlwaysShow;
				// A caption left up by an always-show entry is force-hidden once a normal caption
				// is due while captions are off.
				bool needToHidePreviousCaptions = previousCaptionWasAlwaysShow && !captionIsAlwaysShow && !AppSettings.CaptionsEnabled && !suppressCaptions;
				
				if (displayNeedsToBeUpdated && captionsListExists)
				{
					while (part.captions.Count > captionIndex && part.captions[captionIndex].timeCode <= playTime)
					{
						if (needToHidePreviousCaptions)
						{
							HideCaptions(true);
							previousCaptionWasAlwaysShow = false;
							break;
						}
						
						if (captionIsAlwaysShow)
						{
							previousCaptionWasAlwaysShow = true;
						}
						
						ScriptTarget captionsScriptTarget = ScriptTarget.Find("CaptionsUI");
						if (!captionsScriptTarget)
						{
							Debug.LogError("Could not find captions UI.");
						}
						else
						{
							CaptionsTarget captionTarget = captionsScriptTarget as CaptionsTarget;
							if (captionTarget)
							{
								if (speakingAvatar != null)
								{
									// The speaker's name is capitalised for display, so "guide"
									// becomes "Guide". This requires a non-empty name.
									string subjectName = char.ToUpper(speakingAvatar.name[0]) + speakingAvatar.name.Substring(1);
									captionTarget.DisplayCaptions(part.captions[captionIndex].part, speakingAvatar.transform.position, false, subjectName);
								}
								else
								{
									captionTarget.DisplayCaptions(part.captions[captionIndex].part, captionTarget.GetGeneralCaptionTargetPosition(), true, "");
								}
							}
						}

						captionIndex++;
					}
				}

				yield return null;

				// During a soft pause the clock is not advanced, so scheduled elements hold their
				// place.
				while (AppSettings.SoftPaused && !interrupted)
				{
					yield return null;
				}

				if (interrupted)
				{
					break;
				}

				// The part clock follows frame time, not the audio source position.
				playTime += Time.deltaTime;
				
				// The part ends overlapTime before the clip does, so the next part can start over
				// its tail. For example, a 5 s clip with 0.5 overlap ends at 4.5 s.
				if (playTime >= clipLength - part.overlapTime)
					break;
			}

			if (enableFastForward)
			{
				ShortcutController.OnShortcutRequest -= Forward;
			}
		}

		void SetAudioMixerGroup(AudioSource source, SpeechPart.ScriptAudio scriptAudio)
		{
			if (scriptAudio.hasAlternativeMixerGroup)
			{
				source.outputAudioMixerGroup = AudioController.Instance.mixer.GetAudioMixerGroup(scriptAudio.alternativeMixerGroup);
			}
		}

		IEnumerator ResetAudioSourceAfterPlayCR(AudioSource audioSource, AudioMixerGroup originalOutputAudioMixerGroup)
		{
			yield return new WaitWhile(() => audioSource.isPlaying);
			
			audioSource.outputAudioMixerGroup = originalOutputAudioMixerGroup;
		}

		/// <summary>
		/// Whether or not to print debugging information to the editor console.
		/// </summary>
		public bool debugOutput = false;
		
		private bool suppressCaptions = false;

		public void SetPlayTime(float newPlayTime)
		{
			// This moves only the schedule clock used for directions, triggers, captions and
			// camera moves. Audio is not seeked.
			playTime = newPlayTime;
		}
	}
}
