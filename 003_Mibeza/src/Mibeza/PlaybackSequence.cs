using System;
using System.Collections;
using UnityEngine;
using Mibeza.UI;
using Mibeza.VR;
using Mibeza.Avatars;
using Mibeza.Utility;
using static Mibeza.Utility.ShortcutController;
using Avatar = Mibeza.Avatars.Avatar;

namespace Mibeza
{
    // Sequence that plays back the current scenario
    // to the user
    public class PlaybackSequence : Sequence
    {
        public enum PlaybackType
        {
            FromUserAvatar,
            FromOtherAvatar
        };

        // where should the playback be coming from?
        [ReadOnly]
        public PlaybackType playbackType;

        [ReadOnly]
        public RecordingData recordingData;

        [ReadOnly]
        public int recordingTakeIndex;

        [ReadOnly]
        public string takeID;

        // where should the playback be coming from?
        [ReadOnly]
        public string otherPlaybackAvatar;

        // return to recorded body after playback
        [ReadOnly]
        public bool returnToRecordedBodyAfterPlayback = true;

        // fast fade time between playbacks
        [ReadOnly]
        public float fadeTime = 0.25f;      

        [ReadOnly]
        public bool doNotChangeCamera;

        [SerializeField]
        PopupUI skipPopup;

        [ReadOnly]
        public bool multiTakePlayback;

        public DialogUI noVoiceRecordedPopup;

        Avatar pelnetroAvatar;
        Avatar recordedAvatar;
        PlayerSlidesRecorder playerSlidesRecorder;
        bool interrupt;
        bool intraInterruptable;
        bool magicWindowMode;
        bool forward;
        bool rewind;
        PlayerRig playerRig;
        AzureSpeechRecognitionManager speechRecognitionManager;
        AvatarManager avatarManager;
        ScreenFade screenFade;
        PerformanceAnalysisManager performanceAnalysisManager;

        /// <summary>
        /// Timeline is in its own coroutine
        /// </summary>
        /// <returns></returns>
        protected override IEnumerator TimelineCR()
        {
            // Hard pause stays off for the whole playback. It is turned back on only at the end of
            // TimelineCR, so any early yield break leaves it off.
            AppSettings.HardPauseAllowed = false;

            // work out if voice alternative input is enabled, log and stop sequence if so
            if (ConfigManager.GetBool("voiceAlternativeInput", false))
            {
                SystemUIManager.PopupOptions options = new SystemUIManager.PopupOptions(
                    Localisation.GetText("dialog/voiceAltInput/title"),
                    Localisation.GetText("dialog/voiceAltInput/pelnetro"),
                    Localisation.GetText("CONTINUE"),
                    "",
                    "");
                SystemUIManager uiManager = FindObjectOfType<SystemUIManager>();
                if (uiManager)
                {
                    yield return uiManager.ShowCR(SystemUIManager.UIType.FitText, options);
                }

                // The sequence ends here after the notice, with no playback, even when no
                // SystemUIManager exists to show it.
                yield break;
            }

            Initialise();

            // If microphone access error
            if (Singleton<BSMicrophone>.Instance.HasMicrophoneAccessError())
            {
                // Display error message
                yield return noVoiceRecordedPopup.RunCR();

                // Stop sequence if player presses back
                if (noVoiceRecordedPopup.SelectedOption == 0)
                {
                    yield break;
                }
            }

            switch (playbackType)
            {
                case PlaybackType.FromUserAvatar:
                    yield return PlaybackCR();
                    break;

                case PlaybackType.FromOtherAvatar:
                    yield return PlayerBackFromDifferentAvatarCR();
                    break;
            }

            AppSettings.HardPauseAllowed = true;
        }        

        // Get components we'll need
        public void Awake()
        {
            playerRig = Singleton<PlayerRigManager>.Instance.ActiveRig;
            speechRecognitionManager = Singleton<AzureSpeechRecognitionManager>.Instance;
            avatarManager = Singleton<AvatarManager>.Instance;
            screenFade = ScreenFade.Active;
            performanceAnalysisManager = Singleton<PerformanceAnalysisManager>.Instance;
            playerSlidesRecorder = FindObjectOfType<PlayerSlidesRecorder>();
        }

        // Do any setup, replaces data assets if required
        private void Initialise()
        {
            // The null-conditionals cover missing take data or an unknown takeID. GetAvatar then
            // gets a null name, and PlaybackCR stops when recordedAvatar is null.
            recordedAvatar = avatarManager.GetAvatar(recordingData.recordingTakeData?.GetRecording(takeID)?.recordedAvatarName);

            // Replace the intended watching avatar with the most likely candidate
            string avatarName = Mustache.Replace(recordingData.intendedWatcherAvatar, Singleton<ScenarioManager>.Instance.currentSession.GetStates());

            // Get avatar
            pelnetroAvatar = avatarManager.GetAvatar(avatarName);
        }

        /// <summary>
        /// This coroutine is for the playback before going into the recorded avatar
        /// </summary>
        protected IEnumerator PlayerBackFromDifferentAvatarCR()
        {
            bool previousUILockState = false;

            //Allow use of UI shortcuts for this sequence only
            previousUILockState = UIInput.lockUIPresses;
            // UI presses are unlocked and shortcuts are routed here only for the duration of
            // playback. Both are restored after the wait.
            UIInput.lockUIPresses = false;
            ShortcutController.OnShortcutRequest += DealWithShortcutRequest;

            avatarManager.GetAvatar(recordingData.recordingTakeData.GetRecording(takeID).recordedAvatarName);
            Avatar playbackAvatar = avatarManager.GetAvatar(otherPlaybackAvatar);

            RecordingTakes.RecordingTake takeData = recordingData.recordingTakeData.GetRecording(takeID);

            // Look at player
            playbackAvatar.LookAt(Singleton<PlayerRigManager>.Instance.ActiveRig.eyeTarget);

            // Prepare for playback
            playbackAvatar.avatarRecorder.PrepareForPlayback();

            // Make sure the avatar looks at the player eyes
            playbackAvatar.avatarRecorder.ForceLookAt(Singleton<PlayerRigManager>.Instance.ActiveRig.eyeTarget);
            // ForceLookAt is applied both before and after Animate, so the idle animation does not
            // override the gaze set up for playback.
            playbackAvatar.Animate(AvatarAnimation.Idle);
            playbackAvatar.avatarRecorder.ForceLookAt(Singleton<PlayerRigManager>.Instance.ActiveRig.eyeTarget);

            // Look at the playback avatar if on a desktop
            if (!AppSettings.Features.VR && doNotChangeCamera == false && recordingData.skipFraming == false)
            {
                // On desktop the view turns to the playback avatar's head before it speaks. The
                // 1.5 seconds give that camera move time to happen before the audio starts.
                playerRig.CameraController.LookAt(playbackAvatar.HeadTransform.position, 45, magicWindowMode ? 0 : 7);
                yield return new WaitForSeconds(1.5f);
            }

            playbackAvatar.Say(takeData.audioRecording);

            playbackAvatar.avatarRecorder.LoadRecording(takeData.motion);

            playbackAvatar.avatarRecorder.StartPlayback();

            // rewindTimer is reset on each rewind but never read afterwards.
            float rewindTimer = Time.time;
            // At each frame check for skip/rewind
            yield return new WaitWhile(() =>
            {
                // Rewind
                if (rewind == true)
                {
                    // Rewind restarts audio, motion and slides together from zero so they stay in
                    // step, then clears the request so it fires only once.
                    rewindTimer = Time.time;

                    // Play back the audio again
                    playbackAvatar.Say(takeData.audioRecording);

                    // Rewind
                    playbackAvatar.avatarRecorder.ForceLookAt(Singleton<PlayerRigManager>.Instance.ActiveRig.eyeTarget);
                    playbackAvatar.avatarRecorder.GoToPlayback(0f);

                    // Rewind slide timer
                    if (playerSlidesRecorder.IsPlaying())
                    {
                        // Reset slides
                        playerSlidesRecorder.RestartPlayback();
                    }

                    rewind = false;
                }

                // The wait ends when the motion playback finishes, on fast-forward, or on a user
                // skip. Audio end is not checked.
                return playbackAvatar.avatarRecorder.IsPlaying() && !forward && !interrupt;
            });

            // Stop the motion and silence the avatar when the wait ended early
            playbackAvatar.avatarRecorder.StopPlayback();
            playbackAvatar.Say(null);

            // Revert to normal audio and camera
            if (recordingData.postPlaybackCameraInstruction.IsAssigned())
            {
                Singleton<CameraDirector>.Instance.PlayCameraInstruction(recordingData.postPlaybackCameraInstruction);
            }
            else
            {
                Singleton<CameraDirector>.Instance.ResetCamera();
            }

            UIInput.lockUIPresses = previousUILockState;
            ShortcutController.OnShortcutRequest -= DealWithShortcutRequest;
        }

        /// <summary>
        /// This timeline is for the sequence playing back into a new avatar
        /// </summary>
        /// <returns></returns>
        protected IEnumerator PlaybackCR()
        {
            bool previousUILockState = false;

            // See if we need to do a pelnetro
            bool mibezaRequired = avatarManager.GetCurrentlyEmbodiedAvatar() != pelnetroAvatar;

            // Get the recorded take data
            RecordingTakes.RecordingTake takeData = recordingData.recordingTakeData.GetRecording(takeID);

            // Get the timings for when the playback slides
            // should be displayed
            if (takeData.HasSlideTimings)            
            {
                // Slides are keyed by the recording ID and prepared before any transition, so
                // StartPlayback can begin them in sync with the audio later on.
                playerSlidesRecorder.LoadRecording(takeData.slideTimingsSession, recordingData.ID);
                playerSlidesRecorder.PrepareForPlayback();
            }

            // check if interruptible
            AppSettings.SoftPauseAllowed = false;

            Avatar userAvatar = Singleton<AvatarManager>.Instance.GetUserAvatar();

            // This allows HandleUserSkip to set interrupt from here until the end of this
            // coroutine. An early yield break leaves the flag true and soft pause off.
            intraInterruptable = true;

            // Always need User Avatar
            if (recordedAvatar == null)
            {
                Debug.LogError("No user avatar available to playback");
                yield break;
            }
            if (mibezaRequired)
            {
                yield return MibeZaequence.TransitionFXUp(recordedAvatar, pelnetroAvatar);
                recordedAvatar.StopPuppeting();

                // Point camera at current body
                playerRig.SwitchToAvatarsPoV(pelnetroAvatar, PlayerRig.PoVMode.PoVOnly);
                // make sure the recorded avatar is visible on desktop
                if (!AppSettings.Features.VR)
                {
                    recordedAvatar.SetHidden(false);
                }
            }
            else if (!multiTakePlayback)
            {
                // Multi-take playback skips the fade so that consecutive takes run without the
                // screen going black between them.
                yield return screenFade?.FadeOutCR(fadeTime, true);
            }

            // Get active avatars
            Avatar[] activeAvatars = avatarManager.GetActiveAvatars();

            // Make everyone look at the user first to avoid late looks
            if (recordingData.lookAtUser)
            {
                foreach (Avatar avatar in activeAvatars)
                {
                    // Clearing each target first avoids late looks, the stale gaze that would
                    // otherwise carry into playback.
                    avatar.LookAt((Transform)null);
                }
            }

            recordedAvatar.avatarRecorder.PrepareForPlayback();

            // Make all avatars look at the recorded avatar
            foreach (Avatar avatar in avatarManager.GetActiveAvatars())
            {
                if (avatar != recordedAvatar && recordingData.lookAtUser)
                {
                    avatar.LookAt(recordedAvatar);
                }
            }

            // Force recorded avatar to look at user
            if (!AppSettings.Features.VR)
            {
                recordedAvatar.Animate(AvatarAnimation.Idle);
                recordedAvatar.SetIK(true);
                if (mibezaRequired)
                {
                    playerRig.CameraController.LookAt(recordedAvatar.HeadTransform.position, 45, magicWindowMode ? 0 : 7, false);
                }
                else
                {
                    if (!multiTakePlayback)
                    {
                        // Fade screen in to display the recorded avatar
                        yield return screenFade?.FadeInCR(fadeTime, true);
                    }
                    // If not going into Mibeza avatar's eyes - Look at the target
                    // but only if we're not NOT looking at the current mibeza avatar
                    if (!doNotChangeCamera)
                    {
                        // 45 and 0 or 7 are passed as they stand. 0 is used in magic window mode.
                        playerRig.CameraController.LookAt(recordedAvatar.HeadTransform.position, 45, magicWindowMode ? 0 : 7);
                        yield return new WaitForSeconds(1.5f);
                    }
                }
            }

            recordedAvatar.avatarRecorder.ForceLookAt(Singleton<PlayerRigManager>.Instance.ActiveRig.eyeTarget);

            if (magicWindowMode)
            {
                yield return StartMagicWindowModeCR(false, recordedAvatar.gazeTarget, false);
            }

            // Remove any frames at the end
            if (AppSettings.Features.VR)
            {
                // Drops up to one second of trailing motion frames in VR before playback.
                recordedAvatar.avatarRecorder.TrimEnd(1f);

                if (!mibezaRequired)
                {
                    // Display recorded avatar
                    yield return screenFade?.FadeInCR(fadeTime, true);
                }
            }

            if (mibezaRequired)
            {
                yield return MibeZaequence.TransitionFXDown(recordedAvatar, pelnetroAvatar);
            }

            // TimeListening is logged as the audio length. It comes from the microphone and is not
            // measured from the take's clip.
            BSLogger.Log("Start playback audio length = " + Singleton<BSMicrophone>.Instance.TimeListening + " secs", BSLogger.LogClassification.Info);

            // Audio, motion and slides are started back to back so their clocks line up. Rewind
            // resets all three to zero for the same reason.
            recordedAvatar.Say(takeData.audioRecording);
            recordedAvatar.avatarRecorder.LoadRecording(takeData.motion);

            if (takeData.HasSlideTimings)
            {
                playerSlidesRecorder.StartPlayback();
            }

            recordedAvatar.LookAt(pelnetroAvatar.HeadTransform);

            recordedAvatar.avatarRecorder.StartPlayback();

            //Allow use of UI shortcuts for this sequence only
            previousUILockState = UIInput.lockUIPresses;
            UIInput.lockUIPresses = false;
            ShortcutController.OnShortcutRequest += DealWithShortcutRequest;

            // The popup is optional and is hidden again right after the wait loop.
            skipPopup?.Show();

            float startTime = Time.time;

            // At each frame check for skip/rewind
            yield return new WaitWhile(() =>
            {
                // Rewind
                if (rewind == true)
                {
                    // startTime restarts on rewind, so the "Playback ended" log gives the time
                    // since the last restart, not the total.
                    startTime = Time.time;

                    // Play back the audio again
                    recordedAvatar.Say(takeData.audioRecording);

                    // Rewind
                    recordedAvatar.LookAt(pelnetroAvatar.HeadTransform);
                    recordedAvatar.avatarRecorder.GoToPlayback(0f);

                    // Rewind slide timer
                    if (playerSlidesRecorder.IsPlaying())
                    {
                        // Reset slides
                        playerSlidesRecorder.RestartPlayback();
                    }

                    rewind = false;
                }

                // The loop ends when the motion recording stops playing, on fast-forward, or on a
                // user skip (interrupt).
                return recordedAvatar.avatarRecorder.IsPlaying() && !forward && !interrupt;
            });

            skipPopup?.Hide();
            // Stops the motion and silences the avatar, which matters when the loop ended early
            // because of skip or forward.
            recordedAvatar.avatarRecorder.StopPlayback();
            recordedAvatar.Say(null);

            // Hide playback slides
            if (playerSlidesRecorder.IsPlaying())
            {
                playerSlidesRecorder.StopPlayback();
            }

            BSLogger.Log("Playback ended, time = " + (Time.time - startTime) + " secs", BSLogger.LogClassification.Info);

            // interrupt is cleared so a later playback is not skipped at once. forward is not
            // cleared here.
            interrupt = false;

            // UI lock and shortcut routing are restored before the transitions, so shortcuts only
            // act during the playback itself.
            UIInput.lockUIPresses = previousUILockState;
            ShortcutController.OnShortcutRequest -= DealWithShortcutRequest;

            if (recordingData.fadeOut)
            {
                yield return MibeZaequence.TransitionFXUp(recordedAvatar, userAvatar);
            }

            // restore the camera to avatar's head/eyes
            if (recordingData.postPlaybackCameraRest)
            {
                playerRig.CameraController?.ResetToDefault();
            }

            if (returnToRecordedBodyAfterPlayback)
            {
                // Returns the recorded avatar from playback to live puppeting by the player rig.
                // The watcher avatar is put into a waiting pose facing it.
                recordedAvatar.avatarRecorder.CleanUpAfterPlayback();

                // Point camera at current body
                playerRig.SwitchToAvatarsPoV(recordedAvatar, PlayerRig.PoVMode.Embodied);
                pelnetroAvatar.SetToWaitAnimation();
                pelnetroAvatar.LookAt(recordedAvatar);
                recordedAvatar.StartPuppeting(playerRig);

                // If we were in magic window mode, stop
                if (magicWindowMode)
                {
                    yield return StopMagicWindowModeCR(false);
                }

                // If it's desktop mode, revert to the normal camera handling and kill the avatar
                if (!AppSettings.Features.VR)
                {
                    if (recordingData.postPlaybackCameraInstruction.IsAssigned())
                    {
                        Singleton<CameraDirector>.Instance.PlayCameraInstruction(recordingData.postPlaybackCameraInstruction);
                    }
                    else
                    {
                        Singleton<CameraDirector>.Instance.ResetCamera();
                        // Without a camera instruction the recorded avatar is hidden on desktop.
                        // With an instruction it stays visible.
                        recordedAvatar.SetHidden(true);
                    }
                }
            }
            else if (!multiTakePlayback)
            {
                // Explicitly fade out since we don't want to see the avatar turn off its puppeting and switch back to the recording
                yield return screenFade?.FadeOutCR(fadeTime, true);

                // This will reset the transform of the recorded avatar
                if (AppSettings.Features.VR)
                {
                    recordedAvatar.avatarRecorder.CleanUpAfterPlayback();
                }

                //If there are other avatar takes to play, return to pelnetro 
                //else switch back to user avatar in preparation for another take
                if (recordingData.postPlaybackCameraRest)
                {
                    playerRig.SwitchToAvatarsPoV(pelnetroAvatar, PlayerRig.PoVMode.Embodied);
                }

                recordedAvatar.SetToIdleAnimation();
                recordedAvatar.LookAt(pelnetroAvatar);
                pelnetroAvatar.StartPuppeting(playerRig);

                // If we were in magic window mode, stop
                if (magicWindowMode)
                {
                    yield return StopMagicWindowModeCR(false);
                }

                // If it's desktop mode, revert to the normal camera handling
                if (!AppSettings.Features.VR && recordingData.postPlaybackCameraInstruction.IsAssigned())
                {
                    Singleton<CameraDirector>.Instance.PlayCameraInstruction(recordingData.postPlaybackCameraInstruction);
                }
                else if (!AppSettings.Features.VR)
                {
                    Singleton<CameraDirector>.Instance.ResetCamera();
                }

                // Fade in
                yield return screenFade?.FadeInCR(fadeTime, true);
            }

            if (recordingData.fadeIn && !multiTakePlayback)
            {
                yield return MibeZaequence.TransitionFXDown(pelnetroAvatar, userAvatar);
            }

            //Stop interrupting for the rest of the scenario
            intraInterruptable = false;
            AppSettings.SoftPauseAllowed = true;
        }

        /// <summary>
        /// This is a stripped-back version of the how the tutorial handles
        /// magic window mode
        /// </summary>
        /// <returns></returns>
        protected IEnumerator StartMagicWindowModeCR(bool resetGyro, BSGazeTarget target, bool fadeScreen = false)
        {
            if (fadeScreen)
            {
                yield return screenFade.FadeOutCR(fadeTime, true);
            }

            // Lock gaze
            playerRig.CameraController?.LookAt(target.Position, 60, 7);
            playerRig.CameraController?.SetUserControlMode(CameraControlMode.GyroAndDrag);

            if (resetGyro)
            {
                yield return new WaitForSeconds(0.2f);
                playerRig.ResetGyro();
            }

            if (fadeScreen)
            {
                yield return screenFade.FadeInCR(fadeTime, true);
            }
        }

        protected IEnumerator StopMagicWindowModeCR(bool fadeScreen = true)
        {
            if (fadeScreen)
            {
                yield return ScreenFade.Active.FadeOutCR(fadeTime, true);
            }

            playerRig.CameraController?.SetUserControlMode(CameraControlMode.None);

            if (fadeScreen)
            {
                yield return ScreenFade.Active.FadeInCR(fadeTime, true);
            }
        }

        protected override bool HandleUserSkip()
        {
            if (intraInterruptable)
            {
                interrupt = true;

                return true;
            }

            return false;
        }

        protected override IEnumerator PostTimelineCR()
        {
            // If we had a camera instruction near the end of the playback, that would have left the camera
            // in this senario's position - set the camera back to default as we're not expecting one
            if (doNotChangeCamera && recordingData.postPlaybackCameraInstruction.IsAssigned())
            {
                // post playback is handling the camera
            }
            else
            {
                Singleton<CameraDirector>.Instance.ResetCamera();
            }

            playerRig.CameraController?.SetUserControlMode(CameraControlMode.None);

            foreach (Avatar avatar in avatarManager.GetActiveAvatars())
            {
                avatar.SetListeningToUserBehaviour(false);
            }

            // Reset cache
            PerformanceAnalysisHelper.keywordCache = null;

            return base.PostTimelineCR();
        }

        private void OnDestroy()
        {
            // A sequence destroyed during playback still leaves the static shortcut event.
            ShortcutController.OnShortcutRequest -= DealWithShortcutRequest;
        }

        private void DealWithShortcutRequest(ControlEvent x)
        {
            // Each request sets both flags, so a rewind clears a pending fast-forward and the
            // other way round. Any other event clears both.
            rewind = x == ControlEvent.Rewind;
            forward = x == ControlEvent.FastForward;
        }

        /// <summary>
        /// Set a flag that will result in the rest of this sequence being skipped
        /// </summary>
        public void Skip()
        {
            // forward is not reset by this sequence, so a Skip also ends any later wait loop at
            // once.
            forward = true;
        }
    }
}
