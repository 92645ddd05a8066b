// Stands in for the company backend (services Global, Licensing and LMS): submissions and the report built from their metrics.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// A submission's report has one section with one assessment per submitted metric, its score
    /// (0-100) and grade worked out from the metric's values, and the submitted transcript.
    /// </summary>
    internal static class Reports
    {
        public static Reply Submit(Store store, JObject body, string lang)
        {
            JObject metrics = body["metrics"] as JObject ?? new JObject();
            float duration = Number(metrics["captureDuration"]);
            JObject[] submitted = (metrics["metrics"] as JArray ?? new JArray()).OfType<JObject>().ToArray();
            var assessments = new JArray(submitted.Select((m, i) => Assess(m, i, duration)));
            string id = Guid.NewGuid().ToString("N");
            string customisation = (string)body["customisationId"];
            JObject entry = customisation == null ? null : DataRoutes.FindCustomisation(store, customisation);
            string title = entry != null ? DataRoutes.Localised(entry["title"], lang) : (string)body["contentId"] ?? "practice";
            var report = new JObject
            {
                ["id"] = id,
                ["title"] = "Report: " + title,
                ["description"] = $"{assessments.Count} assessments over {duration:0} seconds",
                ["created"] = DateTime.UtcNow,
                ["locale"] = lang ?? "en",
                ["contentId"] = body["contentId"],
                ["assignmentId"] = body["assignmentId"],
                ["unitId"] = body["unitId"],
                ["customisationId"] = body["customisationId"],
                ["classId"] = body["classId"],
                ["userId"] = body["endUserId"],
                ["endUserId"] = body["endUserId"],
                ["platform"] = metrics["platform"],
                ["schemaVersion"] = 1,
                ["meta"] = body["meta"] as JObject ?? new JObject(),
                ["sections"] = new JArray(new JObject
                {
                    ["id"] = "performance",
                    ["progress"] = new JObject { ["completed"] = assessments.Count, ["total"] = assessments.Count, ["duration"] = duration, ["checkpoints"] = new JArray() },
                    ["assessments"] = assessments,
                    ["transcript"] = metrics["transcript"] as JObject ?? new JObject { ["speakers"] = new JArray(), ["parts"] = new JArray() }
                }),
                ["submitted"] = false
            };
            store.Save("submissions", id, report);
            return Reply.Json(new JObject { ["data"] = report });
        }

        public static Reply MarkSubmitted(Store store, string id, JObject body, string submit)
        {
            JObject report = store.Load("submissions", id);
            if (report == null)
            {
                return Reply.Error(404, "NOT_FOUND", "No such submission: " + id);
            }
            report["submitted"] = string.Equals(submit, "true", StringComparison.OrdinalIgnoreCase);
            report["submittedBy"] = body["endUserId"];
            store.Save("submissions", id, report);
            return Reply.Json(new JObject { ["data"] = new JObject { ["id"] = id, ["submitted"] = report["submitted"] } });
        }

        private static JObject Assess(JObject metric, int index, float duration)
        {
            string metricType = (string)metric["type"] ?? "";
            (string type, string title, float score, string feedback) = Measure(metricType, metric, duration);
            bool known = type != null;
            int rounded = (int)Math.Round(Math.Clamp(score, 0, 100));
            string grade = !known ? "NotProcessed" : rounded < 40 ? "Poor" : rounded < 75 ? "Good" : "Excellent";
            return new JObject
            {
                ["id"] = metricType.ToLowerInvariant() + "-" + (index + 1),
                ["status"] = known ? "Ok" : "NotProcessed",
                ["type"] = type ?? "LLM",
                ["title"] = title,
                ["score"] = rounded,
                ["minScore"] = 0,
                ["maxScore"] = 100,
                ["gradeType"] = grade,
                ["gradeId"] = grade.ToLowerInvariant(),
                ["feedback"] = feedback,
                ["gradeText"] = known ? $"{grade} ({rounded}/100)" : "",
                ["meta"] = metric
            };
        }

        /// <summary>
        /// The assessment type (null for a metric it cannot read), its title, the score and the
        /// feedback, from the metric's own values.
        /// </summary>
        private static (string, string, float, string) Measure(string metricType, JObject m, float duration)
        {
            switch (metricType)
            {
                case "Transcript":
                    int words = Regex.Matches((string)m["transcript"] ?? "", @"[\p{L}\p{N}']+").Count;
                    if (duration <= 0)
                    {
                        return ("Length", "Length", words * 2, $"You spoke {words} words.");
                    }
                    float pace = words * 60 / duration;
                    return ("WordsPerMinute", "Speaking pace", 100 - Math.Abs(pace - 140) / 1.4f,
                        $"You spoke {words} words in {duration:0} seconds, {pace:0} words a minute; about 140 is easy to follow.");
                case "Gaze":
                    JProperty[] targets = (m["targets"] as JObject ?? new JObject()).Properties().ToArray();
                    float share = Math.Min(1, targets.Sum(t => Number(t.Value)));
                    return ("Gaze", "Eye contact", share * 100,
                        $"You looked at {targets.Length} targets ({string.Join(", ", targets.Select(t => t.Name))}) for {share * 100:0}% of the time.");
                case "FillerAnalysis":
                    int count = (int)Number(m["count"]);
                    string matches = string.Join(", ", (m["matches"] as JArray ?? new JArray()).Select(x => (string)x));
                    return ("Fillers", "Filler words", 100 - count * 10, count == 0 ? "You used no filler words." : $"You used {count} filler words: {matches}.");
                case "HandMovement":
                    float speed = Number(m["averageVelocity"]);
                    return ("HandMovement", "Hand movement", 100 - Math.Abs(speed - 0.3f) / 0.3f * 100,
                        $"Your hands moved {speed:0.00} m/s on average; some movement, about 0.3 m/s, helps.");
                case "VoicePitch":
                    float deviation = Number(m["deviation"]);
                    return ("VocalPitch", "Pitch variety", deviation * 2,
                        $"Your pitch averaged {Number(m["averagePitch"]):0} Hz and varied by {deviation:0} Hz; 50 Hz of variety keeps it lively.");
                case "VoiceVolume":
                    float level = Number(m["averageDecibels"]);
                    return ("VocalVolume", "Volume", (level + 60) * 2.5f, $"Your voice averaged {level:0} dB; about -20 dB carries well.");
                case "BodyLanguage":
                    float closed = Number(m["bodyLanguageScore"]);
                    float open = duration > 0 ? 1 - closed / duration : closed > 0 ? 0 : 1;
                    return ("BodyLanguage", "Body language", open * 100, $"Your posture was closed for {closed:0} of {duration:0} seconds.");
                default:
                    return (null, metricType, 0, "This metric is not assessed.");
            }
        }

        // The program's averages are NaN when nothing was sampled; Newtonsoft writes those as
        // strings, which count as 0 here.
        private static float Number(JToken value)
        {
            float number = value != null && (value.Type == JTokenType.Float || value.Type == JTokenType.Integer) ? (float)value : 0;
            return float.IsFinite(number) ? number : 0;
        }
    }
}
