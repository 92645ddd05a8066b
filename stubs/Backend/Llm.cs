// Stands in for the company backend (services Global, Licensing and LMS): the LLM endpoints, a plain stand-in that answers from the request's own text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// No model can be had here: each reply quotes or reworks what the request says, picks an
    /// emotion by word rules, and comes in the shape its caller parses.
    /// </summary>
    internal sealed class Llm
    {
        private const int MaxTurns = 8;

        // A model takes a while to answer; the callers show their waiting views meanwhile.
        private static readonly TimeSpan ThinkingTime = TimeSpan.FromSeconds(1.5);

        private static readonly (string Emotion, string[] Words)[] EmotionRules =
        {
            ("angry", new[] { "angry", "furious", "hate", "ridiculous", "unacceptable" }),
            ("terrified", new[] { "scared", "afraid", "frightened", "terrified" }),
            ("sad", new[] { "sad", "sorry", "unfortunately", "upset", "lost" }),
            ("excited", new[] { "amazing", "fantastic", "excited", "brilliant", "wow" }),
            ("cheerful", new[] { "great", "good", "happy", "thanks", "thank", "love" }),
            ("hopeful", new[] { "hope", "hopefully", "wish" }),
            ("friendly", new[] { "hello", "hi", "please", "welcome" }),
        };

        private static readonly string[] Goodbyes = { "bye", "goodbye", "that's all", "thank you for your time" };

        // Every result field of the program's LLM response classes: the server cannot tell which
        // class a request's caller reads, so one reply fills them all.
        private static readonly string[] TextFields =
        {
            "analysis", "cusAnalysis", "primary_result_reasoning", "primary_result", "secondary_result_reasoning",
            "secondary_result", "calloutAnalysis", "cbAnalysis", "empathy", "openQuestionsOrClarification",
            "paraphrasingOrSummarizing", "paraphrasing", "respectfulCommunication", "clarityOfArguments",
            "mistakesInReasoning", "discriminationAndJudgement", "reasoning", "sbarAnalysis", "feedback_for_candidate", "outcome"
        };

        private static readonly string[] ScoreFields =
        {
            "cusScore", "sbarScore", "patientFocusedScore", "professionalScore", "compassionateScore", "proactiveScore",
            "empathyScore", "openQuestionsOrClarificationScore", "paraphrasingOrSummarizingScore", "paraphrasingScore"
        };

        private readonly Store store;
        private readonly Dictionary<string, Talk> talks = new Dictionary<string, Talk>();

        public Llm(Store store)
        {
            this.store = store;
        }

        public Reply Action(JObject body)
        {
            Thread.Sleep(ThinkingTime);
            JObject parameters = body["parameters"] as JObject ?? new JObject();
            string text = string.Join(" ", parameters.Properties().Select(p => p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None)));
            string[] words = Words(text);
            string[] sentences = Regex.Split(text, @"(?<=[.!?])\s+").Where(s => s.Trim().Length > 0).ToArray();
            int level = Math.Clamp(words.Length / 10 + 1, 1, 5);
            string about = words.Length == 0 ? "nothing was said" : $"{words.Length} words, \"{Excerpt(text, 60)}\"";
            string yes = words.Length > 0 ? "true" : "false";
            var data = new JObject();
            foreach (string field in TextFields)
            {
                data[field] = field + ": " + about;
            }
            foreach (string field in ScoreFields)
            {
                data[field] = level;
            }
            // Flags go as "true"/"false" strings, which Newtonsoft reads into bool and string fields alike.
            foreach (string field in new[] { "result", "validUserInput", "closedLoop" })
            {
                data[field] = yes;
            }
            data["offtopic"] = words.Length > 0 ? "false" : "true";
            data["hiddenPath"] = "false";
            data["score"] = data["answer_score"] = level / 5f;
            data["answer"] = data["summary"] = Excerpt(text);
            data["category"] = data["categoryChoice"] = Emotion(words);
            data["choice"] = parameters.Properties().OrderByDescending(p => p.Value.ToString().Length).Select(p => p.Name).FirstOrDefault() ?? "";
            data["jobRole"] = (string)parameters["jobRole"] ?? "";
            data["interviewQuestion"] = $"Tell me about a time your work on {Topic(words)} made a difference.";
            data["questionCategories"] = data["keywords"] = new JArray(words.Where(w => w.Length > 4).Distinct().Take(5));
            data["purpose_statements"] = new JArray(sentences);
            // The evaluation of an answer speaks to the answer itself, not to the question sent with it.
            string answer = (string)parameters["transcript"] ?? (string)parameters["candidate_answer"] ?? text;
            string[] answered = Words(answer);
            data["feedback_for_candidate"] = answered.Length == 0 ? "Nothing was said, so there is nothing to give feedback on."
                : $"You answered in {answered.Length} words: \"{Excerpt(answer, 80)}\" " + (answered.Length < 25 ? "Say more: the situation, what you did and how it turned out." : "Good detail; end with what the result was.");
            data["good_example"] = answered.Length == 0 ? "" : $"When {Topic(answered)} came up, I worked out what was needed, did it step by step, and in the end it worked.";
            data["candidate_answer_language"] = (string)body["lang"] ?? "en";
            string first = sentences.FirstOrDefault() ?? "", last = sentences.LastOrDefault() ?? "";
            string middle = string.Join(" ", sentences.Skip(1).Take(Math.Max(0, sentences.Length - 2)));
            var parts = new JObject { ["situation"] = first, ["context"] = first, ["task"] = middle, ["action"] = middle, ["result"] = last };
            data["breakdown"] = parts;
            data["hints"] = new JObject(parts.Properties()) { ["other"] = about };
            JArray longer = new JArray(sentences.Where(s => Words(s).Length >= 5)), shorter = new JArray(sentences.Where(s => Words(s).Length < 5));
            data["guidance"] = new JObject { ["good"] = longer, ["bad"] = shorter };
            data["internal_evaluation"] = new JObject { ["positive"] = longer, ["negative"] = shorter };
            data["delegations"] = Delegations(sentences);
            string lower = text.ToLowerInvariant();
            data["notChecked"] = new JArray(new[] { "medication", "monitor", "follow" }.Select((w, i) => lower.Contains(w) ? 0 : i + 1).Where(c => c > 0));
            data["needsCorrection"] = new JArray();
            return Reply.Json(new JObject { ["inferenceId"] = Guid.NewGuid().ToString("N"), ["data"] = data });
        }

        public Reply Feedback(JObject body)
        {
            body["time"] = DateTime.UtcNow.ToString("o");
            store.Append("llm-feedback", body);
            return Reply.Json(body);
        }

        /// <summary>
        /// llm/chat: the reply is a JSON string {message, emotional_tone, emotional_intensity}.
        /// </summary>
        public Reply Chat(string chatId, JObject body)
        {
            Thread.Sleep(ThinkingTime);
            Talk talk = chatId == null ? Open((string)body["customisation"]) : Find(chatId);
            if (talk == null)
            {
                return Reply.Error(404, "UNKNOWN_CHAT", "No chat '" + chatId + "' was started.");
            }
            string said = (string)body["message"] ?? "";
            string reply = chatId == null && said.Trim().Length == 0 ? Greeting(talk) : Answer(talk, said);
            return Reply.Json(new JObject { ["chatId"] = talk.Id, ["reply"] = Line(reply, said) });
        }

        /// <summary>
        /// llm/conversation: opens with the customisation's initial message, said by its first avatar.
        /// </summary>
        public Reply StartConversation(JObject body)
        {
            Thread.Sleep(ThinkingTime);
            Talk talk = Open((string)body["customisation"]);
            string opening = (string)body["message"];
            string content = Line(string.IsNullOrWhiteSpace(opening) ? Greeting(talk) : opening, opening ?? "");
            return Conversation(talk, Message(content, talk.Avatar, "chat"), false);
        }

        /// <summary>
        /// A "tip" request gets coaching on the last thing said; any other gets the avatar's answer,
        /// with meta terminate true after a goodbye or MaxTurns turns.
        /// </summary>
        public Reply Converse(string id, JObject body)
        {
            Thread.Sleep(ThinkingTime);
            Talk talk = Find(id);
            if (talk == null)
            {
                return Reply.Error(404, "UNKNOWN_CONVERSATION", "No conversation '" + id + "' was started.");
            }
            if ((string)body["requestType"] == "tip")
            {
                string last = talk.Said.LastOrDefault() ?? "";
                var tips = new Dictionary<string, string>
                {
                    ["structure"] = $"Start from your point about {Topic(Words(last))}, give one example, then say what it means for them.",
                    ["example"] = last.Length == 0 ? "Say hello and ask an open question." : $"\"{Excerpt(last)}\" - for example, when I ..."
                };
                return Conversation(talk, Message(JsonConvert.SerializeObject(tips), "", "tip"), false);
            }
            string said = (string)body["message"] ?? "";
            string lower = said.ToLowerInvariant();
            bool done = Goodbyes.Any(lower.Contains) || talk.Said.Count + 1 >= MaxTurns;
            return Conversation(talk, Message(Line(Answer(talk, said, done), said), talk.Avatar, "chat"), done);
        }

        private static Reply Conversation(Talk talk, JObject message, bool terminate)
        {
            var meta = new JArray(new JObject { ["key"] = "terminate", ["value"] = terminate ? "true" : "false" });
            return Reply.Json(new JObject { ["chatId"] = talk.Id, ["reply"] = new JObject { ["data"] = new JArray(message), ["meta"] = meta } });
        }

        private static JObject Message(string content, string name, string type)
        {
            return new JObject { ["content"] = content, ["name"] = name, ["messageType"] = type };
        }

        private Talk Open(string customisation)
        {
            JObject entry = customisation == null ? null : DataRoutes.FindCustomisation(store, customisation);
            JToken avatars = entry?["app"]?["avatars"];
            JToken avatar = avatars is JArray list ? list.FirstOrDefault() : avatars;
            var talk = new Talk
            {
                Id = Guid.NewGuid().ToString("N"),
                Title = entry == null ? "" : DataRoutes.Localised(entry["title"], "en"),
                Avatar = (string)avatar?["avatarName"] ?? "Avatar"
            };
            talks[talk.Id] = talk;
            return talk;
        }

        private Talk Find(string id)
        {
            return talks.TryGetValue(id ?? "", out Talk talk) ? talk : null;
        }

        private static string Greeting(Talk talk)
        {
            return talk.Title.Length == 0 ? $"Hello, I'm {talk.Avatar}." : $"Hello, I'm {talk.Avatar}. Let's talk: {talk.Title}.";
        }

        private static string Answer(Talk talk, string said, bool closing = false)
        {
            talk.Said.Add(said);
            string[] words = Words(said);
            if (words.Length == 0)
            {
                return closing ? "Thank you, that is all for today." : "Sorry, I didn't catch that. Could you say it again?";
            }
            if (closing)
            {
                return $"You said: \"{Excerpt(said)}\" Thank you, that is all for today.";
            }
            return said.TrimEnd().EndsWith("?")
                ? $"You ask: \"{Excerpt(said)}\" What do you think yourself about {Topic(words)}?"
                : $"You said: \"{Excerpt(said)}\" Tell me more about {Topic(words)}.";
        }

        /// <summary>
        /// The JSON text the callers split into message, emotional_tone and emotional_intensity.
        /// </summary>
        private static string Line(string reply, string said)
        {
            int intensity = Math.Clamp(1 + said.Count(c => c == '!'), 1, 3);
            var line = new Dictionary<string, string>
            {
                ["message"] = reply,
                ["emotional_tone"] = Emotion(Words(said)),
                ["emotional_intensity"] = intensity.ToString()
            };
            return JsonConvert.SerializeObject(line);
        }

        private static string Emotion(string[] words)
        {
            foreach ((string emotion, string[] cues) in EmotionRules)
            {
                if (words.Any(cues.Contains))
                {
                    return emotion;
                }
            }
            return "chat";
        }

        /// <summary>
        /// For the callout reply: the roles (1 compressions, 2 airway, 3 defibrillator) named in
        /// each sentence go to the people named in it.
        /// </summary>
        private static JObject Delegations(string[] sentences)
        {
            var delegations = new JObject();
            foreach (string person in new[] { "Tala", "Peter", "Zachary" })
            {
                var roles = sentences.Where(s => s.Contains(person, StringComparison.OrdinalIgnoreCase))
                    .SelectMany(s => new[] { "compression", "airway", "defib" }.Select((r, i) => s.Contains(r, StringComparison.OrdinalIgnoreCase) ? i + 1 : 0))
                    .Where(r => r > 0);
                delegations[person] = new JArray(roles);
            }
            return delegations;
        }

        private static string[] Words(string text)
        {
            return Regex.Matches(text ?? "", @"[\p{L}\p{N}']+").Select(m => m.Value.ToLowerInvariant()).ToArray();
        }

        private static string Topic(string[] words)
        {
            return words.OrderByDescending(w => w.Length).FirstOrDefault() ?? "that";
        }

        private static string Excerpt(string text, int length = 120)
        {
            string flat = Regex.Replace(text ?? "", @"\s+", " ").Trim();
            return flat.Length <= length ? flat : flat.Substring(0, length - 3) + "...";
        }

        private sealed class Talk
        {
            public string Id;
            public string Title;
            public string Avatar;
            public List<string> Said = new List<string>();
        }
    }
}
