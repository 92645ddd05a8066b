namespace Mibeza
{
    /// <summary>
    /// What PerformanceAnalysisManager gathers over one analysed response (across its pauses and
    /// resumes) and scores; the analysis panels read it. Times are in seconds.
    /// </summary>
    [System.Serializable]
    public class AnalysisData
    {
        /// <summary>
        /// The item being analysed (its analysis config), whose ID keys the localised texts.
        /// </summary>
        public IIdentifiable identifiable;

        public string transcript = "";
        public float responseTime;
        public int analysisSessionCount;
        public int score;

        public float eyeContactDuration;
        public int eyeContactTargetCount;
        public float powerPoseDuration;
        public float headMovementScore;
        public float normalisedHandAverage;
        public float closedBodyLanguageDuration;

        public bool HasTranscript => !string.IsNullOrEmpty(transcript);

        /// <summary>
        /// Body values stay 0 unless VR body tracking measured them.
        /// </summary>
        public bool HasBodyMotionData => normalisedHandAverage > 0 || closedBodyLanguageDuration > 0;
        public bool HasPowerPose => powerPoseDuration > 0;
        public bool HasHeadMovement => headMovementScore > 0;
    }
}
