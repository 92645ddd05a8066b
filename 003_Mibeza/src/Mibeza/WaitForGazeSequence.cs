/*
 * Waits until gaze tracking reports any gaze time on gazeTargetID, optionally playing a reminder
 * animation section part-way, and gives up after a timeout.
 */
using System.Collections;
using Mibeza.Animation;
using Mibeza.Utility;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Mibeza
{
    public class WaitForGazeSequence : Sequence
    {
        [Header("Set via Node")]
        [ReadOnly]
        public string gazeTargetID;
        [ReadOnly]
        public Script reminderScript;
        [ReadOnly]
        public string reminderPart;
        [ReadOnly]
        public float reminderTime = 3f;
        [ReadOnly]
        public float exitTime = 10f;
        
        bool lookingAtTarget;
        /// <summary>
        /// True between StartTracking and StopTracking in TimelineCR; read by OnDestroy.
        /// </summary>
        bool tracking;

        protected override IEnumerator TimelineCR()
        {
            Singleton<GazeTracking>.Instance.StartTracking();
            tracking = true;

            var timer = 0.0f;
            bool reminderPlayed = false;

            while (!lookingAtTarget)
            {
                timer += Time.deltaTime;

                if (GazeTracking.SumGazeTimeForTargets(gazeTargetID) > 0)
                {
                    lookingAtTarget = true;
                    break;
                }
                
                yield return null;

                // After reminderTime the reminder section plays once and the timer restarts, so
                // exitTime then counts from the end of the reminder; with the defaults that means
                // a reminder at about 3 s and an exit about 10 s after it finishes. With no
                // reminder script the loop exits after exitTime alone.
                if (timer > reminderTime && !reminderPlayed && reminderScript != null)
                {
                    yield return Singleton<AnimationManager>.Instance.PlaySection(reminderScript.GetSectionUsingID(reminderPart));
                    reminderPlayed = true;
                    timer = 0;
                }
                
                if (timer > exitTime)
                {
                    break;
                }
            }
            
            Singleton<GazeTracking>.Instance.StopTracking();
            tracking = false;
        }

        private void OnDestroy()
        {
            // A sequence destroyed mid-wait, e.g. on a skip, still stops the tracking it started.
            if (tracking) Singleton<GazeTracking>.Instance?.StopTracking();
        }
    }
}
