/*
 * Works out which gaze target the player is looking at. Each frame it takes the active rig's eye
 * transform, treats its forward direction as a ray and flags every registered BSGazeTarget that
 * lies within that target's Size of the ray. The static helpers and the timing reports read the
 * shared BSGazeTarget.gazeTargets list and each target's gazeTimer. The tracking methods only
 * reset timers and toggle the shared timersEnabled flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibeza.VR;
using UnityEngine;

namespace Mibeza
{
    public class GazeTracking : Utility.Singleton<GazeTracking>, ITracker
    {

        public const string EyesID = "eyes";

        Transform gazeTransform;
        Ray ray;
        BSGazeTarget currentTarget;


        /// <summary>
        /// Without matchExactID, an id matches any target whose id contains it as a case-sensitive
        /// substring; this applies to all three static helpers.
        /// </summary>
        public static float SumGazeTimeForTargets(string id, bool matchExactID = false)
        {
            if (matchExactID)
            {
                return BSGazeTarget.gazeTargets.Where(target => target.id == id).Sum(target => target.gazeTimer);
            }
            return BSGazeTarget.gazeTargets.Where(target => target.id.Contains(id)).Sum(target => target.gazeTimer);
        }
        public static int CountGazeTargetsWithMinGazeTime(string id, float minGazeTime, bool matchExactID=false)
        {
            if (matchExactID)
            {
                return BSGazeTarget.gazeTargets.Count(target => target.id == id && target.gazeTimer >= minGazeTime);
            }
            return BSGazeTarget.gazeTargets.Count(target => target.id.Contains(id) && target.gazeTimer >= minGazeTime);
        }
        /// <summary>
        /// Only targets active in the hierarchy are counted, whatever their timer values.
        /// </summary>
        public static int CountActiveGazeTargetsOfID(string id, bool matchExactID = false)
        {
            if (matchExactID)
            {
                return BSGazeTarget.gazeTargets.Count(target => target.gameObject.activeInHierarchy && target.id == id);
            }
            return BSGazeTarget.gazeTargets.Count(target => target.gameObject.activeInHierarchy && target.id.Contains(id));
        }

        public bool Timing { get => BSGazeTarget.timersEnabled; }


        public List<KeyValuePair<string, float>> GetOrderedTargetTimings()
        {
            var list = new List<KeyValuePair<string, float>>();
            // When the VR feature is off this returns an empty list, whereas GetTargets returns
            // null.
            if (!AppSettings.Features.VR) return list;
            foreach (BSGazeTarget t in BSGazeTarget.gazeTargets)
            {
                list.Add(new KeyValuePair<string, float>(t.FullPath, t.gazeTimer));
            }
            return list.OrderByDescending(x => x.Value).ToList();
        }

        public Dictionary<string, float> GetTargets() {
            if (!AppSettings.Features.VR) return null ;
            Dictionary<string, float> list = new();
            foreach (BSGazeTarget t in BSGazeTarget.gazeTargets)
            {
                // Dictionary.Add throws if two targets share a FullPath.
                list.Add(t.FullPath, t.gazeTimer);
            }
            return list;
        }

        public bool HasEyeContact()
        {
            // True only when the last target hit this frame has the id "eyes".
            return currentTarget != null && currentTarget.id == EyesID;
        }

        private void Update()
        {

            if (!gazeTransform)
            {
                // The eye transform is looked up lazily and retried each frame until a rig
                // supplies one.
                gazeTransform = PlayerRigManager.Instance.ActiveRig?.eyeTarget;
            }

            if (gazeTransform)
            {
                ray.origin = gazeTransform.position;
                ray.direction = gazeTransform.forward;

                // Several targets can be flagged RayOver at once, but currentTarget ends up as the
                // last match in list order.
                currentTarget = null;
                if (BSGazeTarget.gazeTargets != null) {
                    foreach (BSGazeTarget t in BSGazeTarget.gazeTargets)
                    {
                        // The cross product's length is the perpendicular distance from the target
                        // to the ray; only targets in front of the viewer count, and targets within
                        // 0.4 units of the eye are ignored.
                        if (Vector3.Dot(ray.direction, t.transform.position - ray.origin) > 0f && Vector3.Cross(ray.direction, t.transform.position - ray.origin).magnitude < t.Size && Vector3.Distance(t.transform.position, ray.origin) > 0.4f)
                        {
                            currentTarget = t;
                            t.RayOver = true;
                        }
                        else
                        {
                            t.RayOver = false;
                        }
                    } 
                }
            }

        }

        public void StartTracking()
        {
            foreach (BSGazeTarget t in BSGazeTarget.gazeTargets)
            {
                t.RayOver = false;
                t.ResetTimers();
            }

            // Timers are reset before timing is re-enabled, so each run counts from zero.
            BSGazeTarget.timersEnabled = true;
        }

        public void PauseTracking()
        {
            BSGazeTarget.timersEnabled = false;
        }

        public void ResumeTracking()
        {
            // Resuming restarts tracking, so timers gathered before the pause are cleared.
            StartTracking();
        }

        public void StopTracking()
        {
            BSGazeTarget.timersEnabled = false;
        }

    }
}
