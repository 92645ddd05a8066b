/*
 * Drives an in-editor preview that shows one avatar at a time from a container and plays its
 * animations. Start hides every avatar under the container, then shows and seats the first one. It
 * subscribes to the subject, animation, stance and emotion dropdowns and raises OnReload so
 * dropdowns listening to it repopulate. Dropdown choices are collected into the direction field,
 * which PlayAnimation hands to AvatarDirection.Play. The sit and stand coroutines instead step
 * through the avatar's whole animation set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Avatars;
using TMPro;
using UnityEngine;
using Avatar = Mibeza.Avatars.Avatar;

namespace Mibeza.InGameEditor
{
    public class AvatarAnimationPreview : MonoBehaviour
    {
        /// <summary>
        /// Filled in Start and read by AvatarDropdown, which lists these avatars and maps its
        /// selected index back into this list.
        /// </summary>
        [NonSerialized]
        public List<Avatar> availableAvatarsInScene;
        [SerializeField] AvatarDropdown subjectDropdown;
        [SerializeField] EmotionDropdown emotionDropdown;
        [SerializeField] StanceDropdown stanceDropdown;
        [SerializeField] AnimationDropdown animationDropdown;
        [SerializeField] TextMeshProUGUI currentAnimationLabel;
        [SerializeField] GameObject avatarsContainer;
        [SerializeField] AvatarSeat seat;
        [SerializeField] AvatarSeat standingSeat;
        [SerializeField] AvatarSeat bedSeat;
        int selectedAvatarIndex = 0;
        AvatarDirection direction;
        Avatar subjectAvatar;

        public event Action OnReload;

        void Start()
        {
            // The true argument includes inactive avatars, so ones disabled in the scene are still
            // listed.
            availableAvatarsInScene = avatarsContainer.GetComponentsInChildren<Avatar>(true).ToList();
            foreach (var avatar in availableAvatarsInScene)
            {
                avatar.gameObject.SetActive(false);
            }

            // selectedAvatarIndex starts at 0, so the container must hold at least one avatar.
            subjectAvatar = availableAvatarsInScene[selectedAvatarIndex];
            subjectAvatar.gameObject.SetActive(true);

            subjectAvatar.PlaceInSeat(seat);
            animationDropdown.onSelect += OnAnimationChange;
            subjectDropdown.onSelect += OnSubjectChange;
            stanceDropdown.onSelect += OnStanceChange;
            emotionDropdown.onSelect += OnEmotionChange;
            animationDropdown.AnimationSet = subjectAvatar.animationSet;

            // Raised after the avatar list exists, so dropdowns that populate from it see a
            // non-null list.
            OnReload?.Invoke();         
        }

        string currentIdleAnimation = "";

        public void PlayAnimation()
        {
            AvatarDirection.Play(subjectAvatar, direction, 0, false);
        }

        public void PlaceInSeat()
        {
            subjectAvatar.PlaceInSeat(seat);
        }

        public void PlaceInStandingSeat()
        {
            subjectAvatar.PlaceInSeat(standingSeat);
        }

        public void PlaceInBedSeat()
        {
            subjectAvatar.PlaceInSeat(bedSeat);
        }

        public void PlaySitAnimations()
        {
            StartCoroutine(PlaySitAnimationsCR());
        }

        public void PlayStandAnimations()
        {
            StartCoroutine(PlayStandAnimationsCR());
        }

        IEnumerator PlaySitAnimationsCR()
        {
            subjectAvatar.PlaceInSeat(seat);
            foreach (var anim in subjectAvatar.animationSet.animations)
            {
                // Only non-idle animations whose stance name does not contain "Stand" play here.
                // PlayStandAnimationsCR takes the complementary non-idle set.
                if (!anim.stance.ToString().Contains("Stand") && !anim.idle)
                {
                    subjectAvatar.SetBodyStance(anim.stance);
                    subjectAvatar.Animate(anim, false);
                    // Each animation gets its clip length plus a 2 second gap, e.g. a 3 s clip
                    // holds for 5 s before the next one starts.
                    yield return new WaitForSeconds(anim.clip.length + 2f);
                }
            }
        }

        IEnumerator PlayStandAnimationsCR()
        {
            subjectAvatar.PlaceInSeat(standingSeat);
            foreach (var anim in subjectAvatar.animationSet.animations)
            {
                if (anim.stance.ToString().Contains("Stand") && !anim.idle)
                {
                    subjectAvatar.SetBodyStance(anim.stance);
                    subjectAvatar.Animate(anim, false);
                    yield return new WaitForSeconds(anim.clip.length + 2f);
                }
            }
        }

        void Update()
        {
            // Read every frame from the avatar's current animation state rather than from the
            // dropdown choice.
            currentAnimationLabel.text = $"Currently playing: {subjectAvatar.animancer.States.Current.Clip.name}";
        }

        public void OnSubjectChange(string subjectName)
        {
            availableAvatarsInScene[selectedAvatarIndex].gameObject.SetActive(false);
            // Matched case-insensitively because AvatarDropdown lowercases avatar names in its
            // options.
            selectedAvatarIndex = availableAvatarsInScene.FindIndex(a => string.Equals(a.gameObject.name, subjectName, StringComparison.OrdinalIgnoreCase));
            subjectAvatar = availableAvatarsInScene[selectedAvatarIndex];
            availableAvatarsInScene[selectedAvatarIndex].gameObject.SetActive(true);
            
            // A new subject is always placed in the sitting seat, whatever seat the previous one
            // was in.
            subjectAvatar.PlaceInSeat(seat);

            animationDropdown.AnimationSet = subjectAvatar.animationSet;
        }

        public void OnAnimationChange(string animationName)
        {
            direction.animation = animationName;
        }

        public void OnEmotionChange(Emotions emotion)
        {
            direction.emotion = emotion;
        }

        public void OnStanceChange(Stances stance)
        {
            direction.stance = stance;
        }
    }
}
