/*
 * Times how long the player holds a power pose. Both hand targets must be 0.4 to 0.7 below the
 * eye, between 0.25 and 0.4 apart, and each on its own side of the head. Each frame while checking
 * is on, Update runs the three tests and adds the frame time when all of them pass. StartTracking
 * zeroes the duration and takes the hands and eye from the active rig. Pause, resume and stop only
 * toggle checking, so the duration survives them.
 */
using UnityEngine;

using Mibeza.VR;
using Mibeza.Utility;

namespace Mibeza
{
    public class PowerPoseDetection : MonoBehaviour, ITracker
    {
        private Transform leftHand, rightHand;
        private Transform eyeTransform;
        private bool checkForPowerPose;
        private float powerPoseDuration;
        private float distanceBetweenControllers;
        /// <summary>
        /// Both ranges are open, so a value equal to either bound fails.
        /// </summary>
        private (float lowerDist, float upperDist) controllersAcceptableDistanceRange = (0.25f, 0.4f);
        private (float lowerHeight, float higherHeight) controllersAcceptableHeight = (0.4f, 0.7f);

        void Update()
        {
            if (checkForPowerPose)
            {
                CheckIfPowerPose();
            }
        }

        public float GetPowerPoseDuration()
        {
            return powerPoseDuration;
        }

        private void CheckIfPowerPose()
        {
            // The && stops at the first failing test, so distanceBetweenControllers is refreshed
            // only on frames where the height test passes.
            if (ControllersOnCorrectHeight() && ControllersInAcceptableDistance() && ControllersOnCorrectSide())
            {
                CountPowerPoseDuration();
            }
        }

        private bool ControllersInAcceptableDistance()
        {
            distanceBetweenControllers = Vector3.Distance(leftHand.position, rightHand.position);

            if (distanceBetweenControllers < controllersAcceptableDistanceRange.upperDist && distanceBetweenControllers > controllersAcceptableDistanceRange.lowerDist)
            {
                return true;
            }
            return false;
        }

        private bool ControllersOnCorrectSide()
        {
            // Projects each hand's offset from the eye onto the eye's right axis: negative is left
            // of the head and positive is right, so crossed or same-side hands fail.
            float dotL = Vector3.Dot(leftHand.transform.position - eyeTransform.transform.position, eyeTransform.transform.right);
            float dotR = Vector3.Dot(rightHand.transform.position - eyeTransform.transform.position, eyeTransform.transform.right);

            if (dotL < 0 && dotR > 0)
            {
                return true;
            }
            return false;
        }

        private bool ControllersOnCorrectHeight()
        {
            // Positive when the hand is below the eye. An eye at 1.7 and a hand at 1.2 give 0.5,
            // which is inside the range.
            float diffHeightLeft = eyeTransform.position.y - leftHand.position.y;
            float diffHeightRight = eyeTransform.position.y - rightHand.position.y;

            if (diffHeightLeft < controllersAcceptableHeight.higherHeight && diffHeightLeft > controllersAcceptableHeight.lowerHeight &&
                diffHeightRight < controllersAcceptableHeight.higherHeight && diffHeightRight > controllersAcceptableHeight.lowerHeight)
            {
                return true;
            }
            return false;
        }

        private void CountPowerPoseDuration()
        {
            powerPoseDuration += Time.deltaTime;
        }

        public void StartTracking()
        {
            powerPoseDuration = 0;
            leftHand = Singleton<PlayerRigManager>.Instance.ActiveRig.leftHandTarget;
            rightHand = Singleton<PlayerRigManager>.Instance.ActiveRig.rightHandTarget;
            eyeTransform = Singleton<PlayerRigManager>.Instance.ActiveRig.EyeTransform;
            checkForPowerPose = true;
        }

        public void PauseTracking()
        {
            checkForPowerPose = false;
        }

        public void ResumeTracking()
        {
            checkForPowerPose = true;
        }

        public void StopTracking()
        {
            checkForPowerPose = false;
        }
    }
}
