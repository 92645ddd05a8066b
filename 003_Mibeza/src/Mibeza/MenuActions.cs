/*
 * Static actions for in-simulation menu buttons: skipping a step, quitting a module, and the soft
 * and hard pause states. Hard pause shares static fields between the pausing call and the resuming
 * call, which hold whether ghost hands and captions were showing and which audio sources were
 * playing, so each pause must be followed by its own resume for these to be restored. Both pause
 * kinds find every IPausable MonoBehaviour in the scene and notify it of the change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mibeza.Animation;
using Mibeza.Avatars;
using Mibeza.Utility;
using Mibeza.VR;

namespace Mibeza
{
    /// <summary>
    /// A set of functions that perform tasks triggered by in-simulation <see cref="TextButtonUI"/>s.
    /// </summary>
    internal static class MenuActions
    {
        /// <summary>
        /// During pre-onboarding this completes onboarding instead of quitting. Otherwise it logs
        /// the quit, leaves the session, aborts the running sequence and returns to the top of the
        /// step stack. In both cases progression controls are unsubscribed.
        /// </summary>
        public static void SkipOrQuitModule()
        {
            Singleton<AnimationManager>.Instance.Interrupt();

            if (Singleton<ScenarioManager>.Instance.IsCurrentlyRunningPreOnboarding())
            {
                Singleton<ScenarioManager>.Instance.CompleteOnboardingAndContinue();
            }
            else
            {
                BSLogger.Log($"User quit module\n\n", BSLogger.LogClassification.Step);
                Singleton<ScenarioManager>.Instance
                    .LeaveCurrentSession(false);
                Singleton<StepSequencer>.Instance.AbortCurrentSequence();
                Singleton<StepSequencer>.Instance
                    .PopToTopOfStackAndPlay();
            }

            ProgressionControls.UnsubscribeAll();
        }

        // Triggered by a skip button in the UI.
        public static void Skip()
        {
            Singleton<AnimationManager>.Instance.Interrupt();
            Singleton<StepSequencer>.Instance.AbortCurrentSequence();
            Singleton<StepSequencer>.Instance
                .PopStackAndPlay();
            ProgressionControls.UnsubscribeAll();
        }

        /// <summary>
        /// Soft pause. Like a focus level, except triggered by user input rather than extrememly technical issues.
        /// </summary>
        public static void SetSoftPauseState(bool state)
        {
            // Returning early when the state is unchanged keeps listeners from getting a repeated
            // notification.
            if (AppSettings.SoftPaused == state)
                return;

            AppSettings.SoftPaused = state;
            IEnumerable<IPausable> pausables = Object.FindObjectsOfType<MonoBehaviour>().OfType<IPausable>();
            Avatars.Avatar userAvatar = Singleton<AvatarManager>.Instance.GetCurrentlyEmbodiedAvatar();

            foreach (IPausable pausable in pausables)
            {
                if (userAvatar != null)
                {
                    // Skips any pausable whose ToString text contains the embodied avatar's name,
                    // so the user's own avatar keeps running during a soft pause.
                    if (!pausable.ToString().Contains(userAvatar.name))
                    {
                        pausable.OnSoftPauseStateChange(state);
                    }
                }
                else
                {
                    pausable.OnSoftPauseStateChange(state);
                }
            }
        }

        /// <summary>
        /// Saved when hard pause begins and read when it ends.
        /// </summary>
        private static bool wasShowingGhostHands = false;
        private static bool wasShowingCaptions = false;

        private static List<AudioSource> playingAudioSources = new();

        /// <summary>
        /// Hard pause. Like a focus level, except triggered by user input rather than extrememly technical issues.
        /// </summary>
        public static bool SetHardPauseState(bool state, bool showGhostHands = true)
        {
            try
            {
                if (AppSettings.HardPaused == state)
                    return false;

                AppSettings.HardPaused = state;

                // Set the avatar to active only when we are not in a hard pause state.
                Singleton<AvatarManager>.Instance.GetCurrentlyEmbodiedAvatar()?.gameObject.SetActive(!state);

                if (AppSettings.Features.VR)
                {
                    HandleVRPauseState(state, showGhostHands);
                }

                ManageAudioSources(state);

                IEnumerable<IPausable> pausables = Object.FindObjectsOfType<MonoBehaviour>().OfType<IPausable>();

                foreach (IPausable pausable in pausables)
                {
                    pausable.OnHardPauseStateChange(state);
                }

                ToggleCaptions(state);

                // Scaled time stops while hard paused and runs at normal speed again on resume.
                Time.timeScale = state ? 0 : 1;

                if (!AppSettings.Features.VR)
                {
                    Singleton<AvatarManager>.Instance.GetUserAvatar()?.SetToIdleAnimation();
                }

                return true;
            }
            catch (System.Exception e)
            {
                // If any step fails, time is set back to normal speed and the step UI is shown, so
                // the app is not left frozen.
                BSLogger.Log($"Error setting hard pause state: {e.Message}\n{e.StackTrace}");
                Time.timeScale = 1;
                Singleton<StepSequencer>.Instance.ShowUI(null);
                return false;
            }
        }

        /// <summary>
        /// Hides the captions while paused and on resume sets them back to the visibility saved at
        /// pause time; without a CaptionsUI target it does nothing.
        /// </summary>
        private static void ToggleCaptions(bool state)
        {
            ScriptTarget captionsUI = ScriptTarget.Find("CaptionsUI");
            if (!captionsUI) return;

            GameObject captionsUIObject = captionsUI.gameObject;
            if (state)
            {
                wasShowingCaptions = captionsUIObject.activeSelf;
                captionsUIObject.SetActive(false);
            }
            else
            {
                captionsUIObject.SetActive(wasShowingCaptions);
            }
        }

        private static void HandleVRPauseState(bool state, bool showGhostHands)
        {
            var playerRigMgr = Singleton<PlayerRigManager>.Instance;
            if (state)
            {
                // Records whether default hands were showing, so resume can put them back to that
                // state even if showGhostHands turned them on.
                wasShowingGhostHands = playerRigMgr.IsShowingDefaultHands();
                if (showGhostHands)
                {
                    playerRigMgr.ShowDefaultHands(true);
                }
            }
            else
            {
                playerRigMgr.ShowDefaultHands(wasShowingGhostHands);
                wasShowingGhostHands = false;
            }

            // Rigidbody following is turned off for both hands while paused and back on after
            // resume.
            playerRigMgr.leftHand.GetComponent<FollowTransform>().useRigidbody = !state;
            playerRigMgr.rightHand.GetComponent<FollowTransform>().useRigidbody = !state;
        }

        public static void ManageAudioSources(bool state)
        {
            if (state)
            {
                // Inactive objects are included in the search; only sources that are playing are
                // paused and remembered.
                AudioSource[] audioSources = Object.FindObjectsOfType<AudioSource>(true);
                foreach (AudioSource source in audioSources)
                {
                    if (source != null && source.isPlaying)
                    {
                        playingAudioSources.Add(source);
                        source.Pause();
                    }
                }
            }
            else
            {
                // Only the sources this call paused are resumed, and null checks skip sources
                // destroyed in the meantime; the list is then cleared for the next pause.
                foreach (AudioSource source in playingAudioSources)
                {
                    if (source != null)
                    {
                        source.UnPause();
                    }
                }
                playingAudioSources.Clear();
            }
        }
    }
}
