/*
 * Measures how much the head turns by sampling the active rig's eye forward vector every half
 * second and averaging the dot products of consecutive samples. StartTracking clears the sums and
 * records the starting direction. Pause and stop only halt sampling, and resume records a fresh
 * direction so turning during the pause is not counted.
 */
using UnityEngine;

using Mibeza.VR;
using Mibeza.Utility;

namespace Mibeza
{
    public class HeadMovementDetection : MonoBehaviour, ITracker
    {
        private float samplingRate = 0.5f;

        private Transform eyeTransform;

        void HeadSampling(bool value)
        {
            runDetection = value;
        }

        private bool runDetection;
        private Vector3 previousHeadForward;
        private float sumOfDotProducts;
        private int headMovementVectorsCount;
        private float nextTick = 0.0f;

        private float headMovementAverage;

        void Update()
        {
            if (runDetection)
            {
                if (Time.time > nextTick)
                {
                    // nextTick is set 0.5 after the current sample, so samples stay spaced
                    // however late tracking starts or resumes.
                    nextTick = Time.time + samplingRate;
                    // For unit vectors the dot is the cosine of the turn between samples: 1 for no
                    // turn and 0.5 for a 60° turn, so a lower average means more head movement.
                    sumOfDotProducts += Vector3.Dot(previousHeadForward, eyeTransform.forward);
                    previousHeadForward = eyeTransform.forward;
                    headMovementVectorsCount++;
                }
            }
        }

        public float GetHeadMovementAverage()
        {
            // Also stores the result in headMovementAverage. With no samples the count is zero and
            // the float division gives NaN.
            return headMovementAverage = sumOfDotProducts / headMovementVectorsCount;
        }

        public void StartTracking()
        {
            sumOfDotProducts = 0;
            headMovementVectorsCount = 0;
            eyeTransform = Singleton<PlayerRigManager>.Instance.ActiveRig.EyeTransform;
            previousHeadForward = eyeTransform.forward;
            HeadSampling(true);
        }

        public void PauseTracking()
        {
            HeadSampling(false);
        }

        public void ResumeTracking()
        {
            previousHeadForward = eyeTransform.forward;
            HeadSampling(true);
        }

        public void StopTracking()
        {
            HeadSampling(false);
        }
    }
}
