namespace Mibeza
{
    /// <summary>
    /// Assessment session ID. An assessment session that runs on the local device, but is too short
    /// lived to be stored locally or remotely
    /// </summary>
    public readonly struct LocalSessionID
    {
        private readonly string value;
        public readonly string scenarioID;
        public readonly string assessmentID;
        public readonly string unitID;

        public LocalSessionID(string scenarioID, string assessmentID, string unitID)
        {
            // Parts are joined with "-", so ids that themselves contain "-" can produce the same
            // string from different parts, e.g. ("a-b","c","d") and ("a","b-c","d").
            value = scenarioID + "-" + assessmentID + "-" + unitID;
            this.scenarioID = scenarioID;
            this.assessmentID = assessmentID;
            this.unitID = unitID;
        }

        /// <summary>
        /// Lets the id be passed wherever a string is expected; yields the joined value, not any
        /// single part.
        /// </summary>
        public static implicit operator string(LocalSessionID id) => id.value;

        public override string ToString() => value;
    }
}
