/*
 * Holds one GameObjectRecorder for each of the head, left hand and right hand bones of a VRIK rig,
 * and starts and stops all three together. The constructor finds or adds a recorder on each bone.
 * The head records only its own object, while each hand also records its child objects.
 */
using RootMotion.FinalIK;
using UnityEngine;

namespace Mibeza {
    public class IKRecorderSet {
        public Animation.GameObjectRecorder headRecorder;
        public Animation.GameObjectRecorder leftHandRecorder;
        public Animation.GameObjectRecorder rightHandRecorder;

        public IKRecorderSet(VRIK ik) {
            if (ik.references.head == null || ik.references.leftHand == null || ik.references.rightHand == null) {
                Debug.LogError("IK missing references!");
                // Returning here leaves all three recorders null, so isValid reports false.
                return;
            }

            var headRecorderX = ik.references.head.GetComponent<Animation.GameObjectRecorder>();
            if (headRecorderX == null) {
                headRecorderX = ik.references.head.gameObject.AddComponent<Animation.GameObjectRecorder>();
            }

            headRecorder = headRecorderX;
            // False limits the head capture to the head object itself, unlike the hands below,
            // which set true to include their children.
            headRecorder.includeChildren = false;
            
            var leftHandRecorderX = ik.references.leftHand.GetComponent<Animation.GameObjectRecorder>();
            if (leftHandRecorderX == null) {
                leftHandRecorderX = ik.references.leftHand.gameObject.AddComponent<Animation.GameObjectRecorder>();
            }
            
            leftHandRecorder = leftHandRecorderX;
            leftHandRecorder.includeChildren = true;
            
            var rightHandRecorderX = ik.references.rightHand.GetComponent<Animation.GameObjectRecorder>();
            if (rightHandRecorderX == null) {
                rightHandRecorderX = ik.references.rightHand.gameObject.AddComponent<Animation.GameObjectRecorder>();
            }
            
            rightHandRecorder = rightHandRecorderX;
            rightHandRecorder.includeChildren = true;
        }

        public void StartRecording() {
            headRecorder.StartRecording();
            leftHandRecorder.StartRecording();
            rightHandRecorder.StartRecording();
        }

        public void StopRecording() {
            headRecorder.StopRecording();
            leftHandRecorder.StopRecording();
            rightHandRecorder.StopRecording();
        }

        /// <summary>
        /// Each flag needs all three recorders to qualify; for example, hasClip is false when only
        /// the head has a clip.
        /// </summary>
        public bool isRecording => headRecorder.isRecording && leftHandRecorder.isRecording && rightHandRecorder.isRecording;
        public bool isValid => headRecorder != null && leftHandRecorder != null && rightHandRecorder != null;
        public bool hasClip => headRecorder.Clip != null && leftHandRecorder.Clip != null && rightHandRecorder.Clip != null;
    }
}
