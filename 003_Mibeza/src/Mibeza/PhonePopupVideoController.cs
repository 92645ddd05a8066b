/*
 * Plays a script section as a video call inside the phone popup. StartVideo sets the caller's
 * picture from the first part's character and moves the video camera to a named script target. It
 * applies the script's starting avatar directions, switches to the localised script and routes the
 * speakers' voice sources onto this object. It then shows the popup, plays the section through the
 * animation manager, restores the progression-control flag, and puts the camera and voices back.
 * The managers cached in OnEnable must be set before StartVideo runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mibeza.Animation;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.Avatars;

namespace Mibeza
{
    public class PhonePopupVideoController : MonoBehaviour
    {
        [Header("Set via Node")]
        [ReadOnly]
        public Script scriptToPlay;
        [ReadOnly]
        public string sectionToPlay;
        [ReadOnly]
        public bool showProgressionControls;
        [ReadOnly]
        public string videoCameraPositionScriptTarget;

        [Header("Set Locally")]
        public RawImage videoImage;
        public GameObject profileImage;
        public GameObject videoCamera;
        public Transform originalCameraParent;

        //Managers
        private Mibeza.Animation.AnimationManager animationManager;
        private Avatars.AvatarManager avatarManager;
        private Mibeza.ScenarioManager scenarioManager;

        //Used to store data
        private ScriptSection currentSection;
        private Transform originalVoiceParent;

        private void OnEnable()
        {
            //Set up managers
            animationManager = Singleton<Mibeza.Animation.AnimationManager>.Instance;
            avatarManager = Singleton<Avatars.AvatarManager>.Instance;
            scenarioManager = Singleton<Mibeza.ScenarioManager>.Instance;
        }

        public IEnumerator StartVideo()
        {
            //Set up data
            currentSection = scriptToPlay.GetSectionUsingID(sectionToPlay);
            // Reads the first part of the untranslated section, so a section with no parts throws
            // here.
            profileImage.transform.Find("ProfileImage").GetComponent<Image>().sprite = avatarManager.avatarBank.GetAvatarInfoByID(scenarioManager.CurrentScenario.GetAvatarBankIDViaCharacterName(currentSection.parts[0].character)).closeupImage;

            //Set Up Progression Controls to not show
            bool previousEnableProgressionControls = animationManager.EnableProgressionControls;
            // The saved value comes from AnimationManager.EnableProgressionControls and is written
            // back into ProgressionControls.showControls after the section.
            ProgressionControls.showControls = showProgressionControls;

            //Set up VideoCamera
            Transform point = ScriptTarget.Find(videoCameraPositionScriptTarget).transform;
            // Detached to the scene root so it takes the target's world pose; it is reattached at
            // the end.
            videoCamera.transform.parent = null;
            videoCamera.transform.position = point.position;
            videoCamera.transform.rotation = point.rotation;

            //Set up avatars
            foreach (var direction in scriptToPlay.startAvatarDirection)
            {
                Avatars.Avatar avatar = Singleton<Avatars.AvatarManager>.Instance.GetAvatar(direction.subject);
                AvatarDirection.Play(avatar, direction);

                //Animation fix
                if(direction.animation == "")
                {
                    // Avatars with no starting animation are set to Wait and turned toward the
                    // video camera.
                    avatar.Animate(Avatars.AvatarAnimation.Wait);
                    avatar.LookAt(videoCamera.transform);
                }

                //Set audio listener
                originalVoiceParent = avatar.voiceSource.transform.parent;
                // originalVoiceParent is overwritten on every pass, so after the loop it holds
                // only the last avatar's old parent.
                avatar.voiceSource.transform.parent = this.transform;
                avatar.voiceSource.transform.localPosition = Vector3.zero;
            }

            //Turn script localised
            scriptToPlay = Script.GetLocalisedVersion(AppSettings.CurrentLanguageCode, scriptToPlay);
            // The field now holds the localised script, so the section is fetched again from it
            // before the voices are moved.
            currentSection = scriptToPlay.GetSectionUsingID(sectionToPlay);
            MoveAudioSource(true);

            // Timing is 1 s before the show trigger, 1 s before the section, and 1 s after hide
            // before the camera and voices are reset.
            yield return new WaitForSeconds(1f);

            //Show video
            GetComponent<Animator>().SetTrigger("show");

            yield return new WaitForSeconds(1f);

            //Play the section
            yield return animationManager.PlaySection(currentSection);

            //Reset the values
            ProgressionControls.showControls = previousEnableProgressionControls;

            //Hide the video
            GetComponent<Animator>().SetTrigger("hide");

            yield return new WaitForSeconds(1f);

            // The camera returns to originalCameraParent at world origin with no rotation, not at
            // its earlier pose.
            videoCamera.transform.parent = originalCameraParent;
            videoCamera.transform.position = Vector3.zero;
            videoCamera.transform.rotation = Quaternion.identity;

            MoveAudioSource(false);
        }

        /// <summary>
        /// Moves each non-user speaker's voice to this object when toVideo is true and back to the
        /// avatar's own transform otherwise. A character with several parts is moved again to the
        /// same place.
        /// </summary>
        private void MoveAudioSource(bool toVideo)
        {
            foreach (var speech in currentSection.parts)
            {
                //ignore user
                if (speech.character.ToLower() != "user")
                {
                    Avatars.Avatar avatar = Singleton<Avatars.AvatarManager>.Instance.GetAvatar(speech.character);

                    avatar.voiceSource.transform.parent = toVideo ? this.transform : avatar.transform;
                    avatar.voiceSource.transform.localPosition = Vector3.zero;
                }
            }
        }
    }
}
