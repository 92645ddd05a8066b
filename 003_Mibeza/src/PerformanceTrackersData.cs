/*
 * Asset listing which performance trackers to sample and, per tracker, graded value ranges that
 * award points; PerformanceTrackerManager sums the scores of every grade a sample falls in.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PerformanceTrackers", menuName = "Mibeza/User Performance Trackers", order = 2)]
public class PerformanceTrackersData : ScriptableObject
{
    public enum PerformanceTrackerType { Pace, Volume, Intonation, HandGestures, EyeContact }

    [System.Serializable]
    public class PerformanceTracker
    {
        public PerformanceTrackerType type;
        /// <summary>
        /// Ranges may overlap, in which case scores add up, or leave gaps, which earn nothing.
        /// </summary>
        public PerformanceGrade[] grades;
    }

    [System.Serializable]
    public class PerformanceGrade
    {
        [Tooltip("The score user gets if this grade is triggered.")]
        [Range(-1.0f, 1.0f)]
        public float score;
        [Tooltip("Min inclusive threshold.")]
        public float min;
        [Tooltip("Max inclusive threshold.")]
        public float max;
    }

    public PerformanceTracker[] trackers;
}
