using System;
using System.Collections.Generic;

namespace Mibeza
{
    /// <summary>
    /// The verbs and payloads of reported events; FENRATRAReporting posts them to the LMS.
    /// </summary>
    public static class ReportingEvents
    {
        /// <summary>
        /// What a reported event says the user did; FENRATRAReporting sends the name camel-cased as
        /// the event's verb (e.g. "watched").
        /// </summary>
        public enum Verbs
        {
            /// <summary>
            /// Each member's camel-cased name is the verb sent to the LMS, so renaming a member
            /// changes the verb that existing reports use.
            /// </summary>
            Accepted,
            Clicked,
            Conversed,
            Embodied,
            Feedbacked,
            Measured,
            Observed,
            Passed,
            Posted,
            Rated,
            Read,
            Said,
            Scored,
            Segmented,
            Watched
        }

        // The classes below are serialized with JsonConvert into an event's meta.

        [Serializable]
        public class WatchedEvent
        {
            /// <summary>
            /// Public field names become the JSON keys of the event's meta, so renaming a field
            /// changes the payload. A null eyeContact is written as null.
            /// </summary>
            public float duration;
            public bool skipUsed;
            public EyeContactMeasure eyeContact;
        }

        [Serializable]
        public class SaidEvent
        {
            public string locale;
            public string transcript;
            public string transcriptSource;
            public float duration;
            public string take;
            public string context;
        }

        [Serializable]
        public class ReadEvent
        {
            public string source;
        }

        [Serializable]
        public class EmbodiedEvent
        {
            public string gender;
            public string raceGroup;
            public string ageGroup;
        }

        [Serializable]
        public class RatedEvent
        {
            public string questionID;
            public int rating;
            public int min;
            public int max;
            public string text;
        }

        /// <summary>
        /// This class has no fields, so its meta serializes as an empty JSON object.
        /// </summary>
        [Serializable]
        public class SegmentedEvent
        {
        }

        [Serializable]
        public class PassedEvent
        {
            public float time;
            public float completionContribution;
            public float moduleCompletion;
            public string context;
        }

        [Serializable]
        public class ClickedEvent
        {
            public string id;
            public string context;
        }

        [Serializable]
        public class ConversedResponse
        {
            public string mcqID;
            public string category;
            /// <summary>
            /// Seconds taken to answer.
            /// </summary>
            public float time;
            public string responseID;
            public string text;
        }

        [Serializable]
        public class ConversedEvent
        {
            public ConversedResponse[] responses;
            public string result;
            public float time;
        }

        [Serializable]
        public class FeedbackedResponse
        {
            public string optionID;
            public string optionText;
        }

        [Serializable]
        public class FeedbackedEvent
        {
            public string questionID;
            public string questionText;
            public FeedbackedResponse[] responses;
        }

        [Serializable]
        public class Observation
        {
            public string category;
            public bool correct;
            public string id;
            public string description;
            public float time;
        }

        [Serializable]
        public class ObservedEvent
        {
            public Observation[] observations;
            public int attempt;
            /// <summary>
            /// This is an int, so it only holds whole percentages.
            /// </summary>
            public int percentageCorrect;
            public int maxObservations;
            public int livesUsed;
        }

        #region Measures

        [Serializable]
        public class MeasuredEvent
        {
            public float duration;
            /// <summary>
            /// The values are typed as object so each criterion type can carry its own measure
            /// shape. JsonConvert writes each value by its runtime type, and writes the enum keys
            /// as their names.
            /// </summary>
            public Dictionary<ScoreCriteriaType, object> measures;
        }

        /// <summary>
        /// The timings are a list of pairs rather than a dictionary so their order survives.
        /// JsonConvert writes each pair as an object with "Key" and "Value".
        /// </summary>
        [Serializable]
        public class EyeContactMeasure
        {
            /// <summary>
            /// Gaze seconds per target, longest first.
            /// </summary>
            public List<KeyValuePair<string, float>> timings;
        }

        [Serializable]
        public class HeadMovementMeasure
        {
            public float value;
        }

        [Serializable]
        public class PoseDetectionMeasure
        {
            public string type;
            public float value;
        }

        [Serializable]
        public class HandMovementMeasure
        {
            public string type;
            public float value;
        }

        [Serializable]
        public class VoicePitchMeasure
        {
            public int averagePitch;
            public int deviation;
            public int numSamples;
        }

        [Serializable]
        public class VoiceVolumeMeasure
        {
            public int value;
            public int numSamples;
        }

        [Serializable]
        public class WordSpeedMeasure
        {
            /// <summary>
            /// Words per minute.
            /// </summary>
            public int value;
            public int wordCount;
        }

        #endregion

        #region Scores

        /// <summary>
        /// The constructor takes a snapshot of the criterion when the result is built. Changes to
        /// the criterion after that are not reflected here.
        /// </summary>
        [Serializable]
        public class ScoreResult
        {
            public string id;
            public string type;
            public float value;
            public int grade;
            public bool passed;

            public ScoreResult(ScoreCriteria criteria)
            {
                id = criteria.id;
                // The type is stored as the enum name, so the JSON carries text rather than the
                // underlying number.
                type = criteria.type.ToString();
                value = criteria.resultValue;
                grade = criteria.CalculatedGrade;
                passed = criteria.Passed;
            }
        }

        [Serializable]
        public class ScoreEvent
        {
            public string scoreType;
            public ScoreResult[] results;
        }

        /// <summary>
        /// One session state reported by an activity: its key and current value.
        /// </summary>
        [Serializable]
        public class ActivityResult
        {
            public string id;
            public string value;

            public ActivityResult(string id, string value)
            {
                this.id = id;
                this.value = value;
            }
        }

        [Serializable]
        public class ActivityEvent
        {
            public string scoreType;
            public ActivityResult[] results;
        }

        #endregion
    }
}
