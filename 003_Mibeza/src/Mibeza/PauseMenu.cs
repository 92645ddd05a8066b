/*
 * Runs the soft-pause menu as one coroutine. It fades out, pauses tweens and IPausable listeners,
 * moves the player rig onto this object and shows the pause environment and menu. It then waits
 * for a menu selection or the Back button. Afterwards it reverses those steps in order and applies
 * the menu's chosen post action. Update polls the Back button on each frame to start it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;
using Mibeza.Audio;
using Mibeza.Avatars;
using Mibeza.UI;
using Mibeza.Utility;
using Mibeza.VR;

namespace Mibeza
{
    public class PauseMenu : Singleton<PauseMenu>
    {
        [SerializeField] private PauseMenuUI pauseMenu = default;
        [SerializeField] private GameObject pauseEnvironment = default;
        [SerializeField] private AudioMixer audioMixer = default;

        private Vector3 lastUserPos;
        private Quaternion lastUserRot;

        [HideInInspector]
        public bool pauseUIVisible;

        /// <summary>
        /// Returns false when there is no current input device; otherwise true if Back was pressed
        /// this frame on either hand.
        /// </summary>
        private bool PauseButtonTriggered()
        {
            // flatscreen / mobile input catch all
            if (!BSInput.Current)
            {
                return false;
            }

            return BSInput.Current.GetDown(ButtonType.Back, HandType.Left) ||
                   BSInput.Current.GetDown(ButtonType.Back, HandType.Right);
        }

        IEnumerator RunPauseMenuCR()
        {
            // Ends when the menu reports a selection or Back is pressed; pressing Back sets the
            // post action to None, so closing this way just resumes.
            yield return new WaitWhile(() =>
            {
                if (PauseButtonTriggered())
                {
                    pauseMenu.postAction = PauseMenuUI.PostAction.None;
                }
                return !pauseMenu.SelectionMade && !PauseButtonTriggered();
            });
        }

        IEnumerator PauseCR()
        {
            // Refuses to run a second pause on top of an active soft pause.
            if (AppSettings.SoftPaused)
            {
                Debug.LogError("Shouldn't be called if already paused");
                yield break;
            }

            ScreenFade screenFade = ScreenFade.Active;
            PlayerRig playerRig = Singleton<PlayerRigManager>.Instance.ActiveRig;
            CameraController cameraController = playerRig.CameraController;

            // The camera's current control mode is saved and user control is turned off; the saved
            // mode is put back at the very end.
            CameraControlMode currentCameraMode = CameraControlMode.None;
            if (cameraController)
            {
                currentCameraMode = playerRig.CameraController.GetLookAtControl();
                cameraController.SetUserControlMode(CameraControlMode.None);
            }

            AppSettings.SoftPaused = true;
            pauseUIVisible = true;

            yield return screenFade.FadeOutCR(.3f, true);

            // Pauses all playing tweens, including ones still running in the scene.
            List<Tween> pausedTweens = DOTween.PlayingTweens() ?? new List<Tween>();
            foreach (Tween tween in pausedTweens) tween.Pause();

            bool defaultHandsState = Singleton<PlayerRigManager>.Instance.IsShowingDefaultHands();
            
            Singleton<PlayerRigManager>.Instance.ShowDefaultHands(true);

            IEnumerable<IPausable> pauseListeners = FindObjectsOfType<MonoBehaviour>().OfType<IPausable>();

            foreach (IPausable listener in pauseListeners)
            {
                listener.OnSoftPauseStateChange(true);
            }

            lastUserPos = playerRig.RootTransform.position;
            lastUserRot = playerRig.RootTransform.rotation;

            // In VR no offset is added; otherwise the rig is raised one unit, so a pause object at
            // (0, 0, 5) places a non-VR rig at (0, 1, 5).
            Vector3 up = AppSettings.Features.VR ? Vector3.zero : Vector3.up;

            // just move our user to located on-top of the pause game object
            playerRig.RootTransform.position = transform.position + up;
            playerRig.RootTransform.rotation = transform.rotation;

            yield return null;

            pauseEnvironment.SetActive(true);

            AudioController.Instance.mixer?.SetVolume(Mixer.Group.Environmental, 0);

            pauseMenu.GetComponentInParent<PositionForUser>().SetPosition();

            pauseMenu.Show();

            yield return screenFade.FadeInCR(.3f, true);

            // UI presses are unlocked only after the fade-in, so the menu can be used.
            UIInput.lockUIPresses = false;

            yield return RunPauseMenuCR();
            yield return new WaitForSeconds(.4f);

            pauseMenu.Hide();

            yield return ScreenFade.Active.FadeOutCR(.3f, true);

            AudioController.Instance.mixer?.SetVolume(Mixer.Group.Environmental, 100);

            playerRig.RootTransform.position = lastUserPos;
            playerRig.RootTransform.rotation = lastUserRot;
            Singleton<PlayerRigManager>.Instance.ShowDefaultHands(defaultHandsState);

            pauseEnvironment.SetActive(false);

            foreach (Tween tween in pausedTweens) tween.Play();

            foreach (IPausable listener in pauseListeners)
            {
                listener.OnSoftPauseStateChange(false);
            }

            AppSettings.SoftPaused = false;
            pauseUIVisible = false;

            // The chosen action runs after the rig, hands, tweens and listeners are restored and
            // SoftPaused is cleared; None does nothing.
            switch (pauseMenu.postAction)
            {
                case PauseMenuUI.PostAction.Skip:
                    Singleton<StepSequencer>.Instance.CurrentStep.SendInterrupt();
                    break;
                case PauseMenuUI.PostAction.PopStack:
                    Singleton<StepSequencer>.Instance.AbortCurrentSequence();
                    Singleton<StepSequencer>.Instance
                        .PopStackAndPlay(Singleton<ApplicationLauncher>.Instance.launchGraph);
                    break;
                case PauseMenuUI.PostAction.ReturnToLobby:
                    Singleton<StepSequencer>.Instance.AbortCurrentSequence();
                    ProgressionControls.UnsubscribeAll();
                    Singleton<StepSequencer>.Instance.PopToTopOfStackAndPlay();
                    break;
            }

            yield return null;

            yield return screenFade.FadeInCR(.3f, true);

            if (cameraController)
            {
                cameraController.SetUserControlMode(currentCameraMode);
            }
        }

        /// <summary>
        /// Starts the pause only when soft pause is allowed; PauseCR itself rejects a call while
        /// already soft paused.
        /// </summary>
        public void Pause()
        {
            if (AppSettings.SoftPauseAllowed)
            {
                StartCoroutine(PauseCR());
            }
        }

        public void Update()
        {
            if (AppSettings.SoftPauseAllowed && BSInput.Current && PauseButtonTriggered())
            {
                Pause();
            }

            ConfigManager.GetBool("developerMode", false);
        }
    }
}
