using UnityEngine;

namespace Mibeza.Startup
{
    public static partial class MainScene
    {
        /// <summary>
        /// Performance analysis: the manager with its detectors on the same object (its Awake finds
        /// them with GetComponent), and the report manager (gaze tracking is the steps' own).
        /// </summary>
        static partial void AddAnalysis(Transform root, Transform canvas)
        {
            var analysis = Views.Object("PerformanceAnalysis", root);
            analysis.AddComponent<VolumeDetector>();
            analysis.AddComponent<PitchDetection>();
            Views.Set(analysis.AddComponent<SpeechRateDetection>(), "movingAverageDurationInSeconds", 10f);
            analysis.AddComponent<HeadMovementDetection>();
            analysis.AddComponent<PowerPoseDetection>();
            analysis.AddComponent<ParticipationDetection>();
            analysis.AddComponent<BodyLanguageCalculation>();
            analysis.AddComponent<PerformanceAnalysisManager>();
            Views.Add<ReportManager>(root, "ReportManager");
        }
    }
}
