/*
 * Drives three Animators, on the head and both hand bones of a VRIK rig, to replay recorded clips.
 * The constructor finds or adds an Animator on each bone. Play enables all three and gives each
 * its own override controller, built from the shared controller, with every clip replaced by that
 * bone's recording from an IKRecorderSet. Stop only disables the Animators and leaves the
 * controllers assigned, so a later Play reassigns them.
 */
using System.Collections.Generic;
using RootMotion;
using RootMotion.FinalIK;
using UnityEngine;

namespace Mibeza {
    public class IKAnimatorSet {
        public Animator headAnimator;
        public Animator leftHandAnimator;
        public Animator rightHandAnimator;

        private RuntimeAnimatorController animatorController;
        
        public IKAnimatorSet(VRIK ik, RuntimeAnimatorController ac) {
            if (ik.references.head == null || ik.references.leftHand == null || ik.references.rightHand == null) {
                Debug.LogError("IK missing references!");
                // Returning here leaves all three Animator fields null, and Play or Stop would
                // then throw; IKRecorder checks headAnimator for null before calling Play.
                return;
            }

            // IKRecorder creates a new set on every playback, so an Animator already on the bone
            // is reused and no second component is added.
            var headAnimatorX = ik.references.head.GetComponent<Animator>();
            if (headAnimatorX == null) {
                headAnimatorX = ik.references.head.gameObject.AddComponent<Animator>();
            }

            headAnimator = headAnimatorX;
            
            var leftHandAnimatorX = ik.references.leftHand.GetComponent<Animator>();
            if (leftHandAnimatorX == null) {
                leftHandAnimatorX = ik.references.leftHand.gameObject.AddComponent<Animator>();
            }
            
            leftHandAnimator = leftHandAnimatorX;
            
            var rightHandAnimatorX = ik.references.rightHand.GetComponent<Animator>();
            if (rightHandAnimatorX == null) {
                rightHandAnimatorX = ik.references.rightHand.gameObject.AddComponent<Animator>();
            }
            
            rightHandAnimator = rightHandAnimatorX;
            
            animatorController = ac;
        }

        public void Play(IKRecorderSet recorders) {
            headAnimator.enabled = true;
            leftHandAnimator.enabled = true;
            rightHandAnimator.enabled = true;
            
            PlayAnimation(recorders.headRecorder.Clip, headAnimator);
            PlayAnimation(recorders.leftHandRecorder.Clip, leftHandAnimator);
            PlayAnimation(recorders.rightHandRecorder.Clip, rightHandAnimator);
        }

        public void Stop() {
            headAnimator.enabled = false;
            leftHandAnimator.enabled = false;
            rightHandAnimator.enabled = false;
        }
        
        private void PlayAnimation(AnimationClip clip, Animator animator) {
            // Each animator gets its own override controller, so the head clip and the hand clips
            // do not overwrite one another in a shared instance.
            AnimatorOverrideController animatorOverrideController = new AnimatorOverrideController(animatorController);
            // Unity used deprecated members to extract the animations from the animator controller.
            // We must iterate over all animations and assign a new one to each state.
            // But first, we must create a list of key-value pairs which store the state and the animation to override in each pair.
            List<KeyValuePair<AnimationClip, AnimationClip>> overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>();
            // Every clip in the controller maps to the same recorded clip. For example, a
            // controller holding clips A and B ends up with both pointing at the recording, so
            // whichever state plays shows it.
            foreach (AnimationClip oldClip in animatorOverrideController.animationClips) {
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(oldClip, clip));
            }

            // Now we can apply our changes
            animatorOverrideController.ApplyOverrides(overrides);
            animator.runtimeAnimatorController = animatorOverrideController;
        }
    }
}
