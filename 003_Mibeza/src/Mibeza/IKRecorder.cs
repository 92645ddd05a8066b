/*
 * Records head and hand motion from one VRIK avatar and plays it back on another. StartRecording
 * creates an IKRecorderSet on avatarIk's bones when needed, and StopRecording ends the capture.
 * PlayAnimation then builds an IKAnimatorSet on targetIk from the recorded clips, so a recording
 * must be stopped with clips present before playback.
 */
using RootMotion.FinalIK;
using UnityEngine;

namespace Mibeza {
    public class IKRecorder : MonoBehaviour {
        [Tooltip("This is the IK of the avatar to record.")] [SerializeField]
        private VRIK avatarIk;
        
        [Tooltip("This is the IK of the avatar to playback to.")] [SerializeField]
        public VRIK targetIk;

        [Tooltip("This is the animator controller to apply to the playback avatar. It need to automatically play 1 animation.")] [SerializeField]
        private RuntimeAnimatorController animatorController;

        private IKAnimatorSet animators;

        public IKRecorderSet recorders { get; private set; }
        
        /// <summary>
        /// The set is rebuilt only when it is missing or invalid, so repeated recordings reuse the
        /// same recorder components.
        /// </summary>
        private void PrepareToRecord() {
            if (recorders == null || !recorders.isValid) {
                recorders = new IKRecorderSet(avatarIk);
            }
        }

        public void StartRecording() {
            if (recorders == null || !recorders.isValid) {
                PrepareToRecord();
            }

            recorders.StartRecording();
        }

        public void StopRecording() {
            if (recorders != null && recorders.isValid) {
                recorders.StopRecording();
            }
            else {
                Debug.LogError("An error occurred with the recorders.");
            }
        }

        public void PlayAnimation() {
            // The property pattern also matches a null recorders value, so an absent recorder and
            // absent clips both end here.
            if (recorders is not { hasClip: true }) {
                Debug.LogError("Recorder or recording not found!");
                return;
            }
            
            animators = new IKAnimatorSet(targetIk, animatorController);
            if (animators.headAnimator != null) {
                animators.Play(recorders);
            }
        }

        public void StopAnimation() {
            animators?.Stop();
        }
    }
}
