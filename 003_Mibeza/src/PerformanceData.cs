/*
 * Serializable per-category histories of performance samples, each a score paired with the moment
 * it was taken; the constructor creates empty lists so callers can Add without null checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PerformanceData
{
    [Serializable]
    public class PerformanceScore
    {
        public float score;
        /// <summary>
        /// Seconds since tracking started, as PerformanceTrackerManager passes its accumulated
        /// tracking time.
        /// </summary>
        public float timestamp;

        public PerformanceScore(float score, float timestamp)
        {
            this.score = score;
            this.timestamp = timestamp;
        }
    }

    public List<PerformanceScore> pace; 
    public List<PerformanceScore> volume; 
    public List<PerformanceScore> intonation; 
    public List<PerformanceScore> handGestures;
    public List<PerformanceScore> eyeContact;

    public PerformanceData()
    {
        pace = new List<PerformanceScore>();
        volume = new List<PerformanceScore>();
        intonation = new List<PerformanceScore>();
        handGestures = new List<PerformanceScore>();
        eyeContact = new List<PerformanceScore>();
    }
}
