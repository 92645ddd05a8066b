/*
 * JSON payload types for evaluation results. An event carries a type, an id and a list of
 * per-question responses, and QuizEventData adds a score. The response subclasses add an answer
 * shape for each question kind: selected option IDs with their texts, free text, or an integer
 * value. OptIn means only fields marked JsonProperty are written.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Mibeza
{
    [JsonObject(MemberSerialization.OptIn)]
    public class EvaluationEventData
    {
        [JsonProperty] public string type;
        [JsonProperty] public string id;
        [JsonProperty] public List<ResponseData> responses = new List<ResponseData>();

        public string ToJson()
        {
            // TypeNameHandling.None writes no $type metadata, so the output does not record which
            // response subclass each entry was.
            return JsonConvert.SerializeObject(this, Formatting.Indented,
                new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None });
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class QuizEventData : EvaluationEventData
    {
        [JsonProperty] public float score;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class ResponseData
    {
        [JsonProperty] public string questionID;
        [JsonProperty] public string questionText;
        [JsonProperty] public string type;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class MCQResponseData : ResponseData
    {
        [JsonProperty] public List<string> answers = new List<string>();
        [JsonProperty] public List<string> answersText = new List<string>();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class FreeformResponseData : ResponseData
    {
        [JsonProperty] public string answer;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class LikertResponseData : ResponseData
    {
        [JsonProperty] public int answer;
    }
}
