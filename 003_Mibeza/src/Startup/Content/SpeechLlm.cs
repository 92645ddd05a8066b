using System.Collections.Generic;
using System.Reflection;
using Mibeza.LLM;
using UnityEngine;
using XNode;

namespace Mibeza.Startup
{
    /// <summary>
    /// The demo units of the LLM: a coach's feedback on a spoken answer, a chat with Alex, a
    /// spoken conversation with the avatar of a chosen scenario.
    /// </summary>
    public static partial class DemoContent
    {
        const string LlmQuestion = "demo/llm/question";
        const string LlmAnswer = "demo/llm/answer";

        /// <summary>
        /// The user answers a question; two requests go with the answer, one for the STAR
        /// breakdown, shown when it arrives, and one for the coach's evaluation.
        /// </summary>
        static Scenario LlmFeedback()
        {
            var scenario = NewScenario(out var graph, new SerializableKeyValuePair(LlmQuestion, "Tell me about a time you solved a problem at work."));
            scenario.llmAvailable = true;
            scenario.llmRequestsData = LlmRequests(
                LlmRequest("coach", new LLMActionTranscriptQuestion { actionId = "evaluate_answer" }, new LLMResponseUserEvaluation(), ("transcript", LlmAnswer), ("question", LlmQuestion)),
                LlmRequest("star", new LLMActionTranscript { actionId = "breakdown_star" }, new LLMResponseBreakdownSTAR(), ("transcript", LlmAnswer)));
            scenario.llmRequestsData.feedbacks = new List<LLMFeedback> { Rating("coach/feedback", "feedback"), Rating("coach/model", "model_answer") };
            var config = CoachConfig();
            CastAlexAndSam(scenario);
            var avatar = LlmAvatarChoice(graph);
            var stage = Stage(graph, "Staging");
            var answer = AnalysedRecording(graph, "Answer", AnswerData(LlmAnswer), null, config);
            SaveTranscriptTo(answer.recording, LlmAnswer);
            var coach = Llm<LLMTriggerNode>(graph, "AskCoach", "coach");
            var star = Llm<LLMTriggerNode>(graph, "AskStar", "star");
            var waitCoach = Llm<LLMWaitNode>(graph, "WaitCoach", "coach");
            var waitStar = Llm<LLMWaitNode>(graph, "WaitStar", "star");
            var arrived = Llm<BranchOnLLMResponseStateNode>(graph, "StarArrived", "star");
            var save = Llm<LLMProcessResponseNode>(graph, "SaveStar", "star");
            var breakdown = Popup(graph, "Breakdown", "demo/llm/star");
            var grade = Node<AnalysisBranchNode>(graph, "Grade");
            grade.analysisUIConfig = config;
            grade.scoreCriteriaID = "feedback";
            grade.gradeType = ScoreCriteria.GradeType.Good;
            var review = Node<AnalysisReviewNode>(graph, "Review");
            review.analysisUIConfig = config;
            review.analysisReviewSequencePrefab = SpeechPrefabs.CoachReview();
            var none = Popup(graph, "NoFeedback", "demo/llm/none");
            var end = End(graph);

            Link(Node<StartNode>(graph, "Start"), "exit", avatar);
            Link(avatar, "exit", stage);
            Link(stage, "exit", answer.start);
            Link(answer.stop, "exit", coach);
            Link(coach, "exit", star);
            Link(star, "exit", waitCoach);
            Link(waitCoach, "exit", waitStar);
            Link(waitStar, "exit", arrived);
            Link(arrived, "completedExit", save);
            Link(arrived, "failedExit", none);
            Link(save, "exit", breakdown);
            Link(breakdown, "exit", grade);
            Link(grade, "trueExit", review);
            Link(grade, "falseExit", review);
            Link(review, "exit", end);
            Link(none, "exit", end);
            return scenario;
        }

        /// <summary>
        /// A chat with Alex: each turn the user speaks (or types, with voice alternative input),
        /// the first turn opens the chat and the next ones reply in it; Alex says each reply. The
        /// chat controller's Finish button ends the chat: at once on the user's turn, else after
        /// Alex's reply.
        /// </summary>
        static Scenario LlmChat()
        {
            var scenario = NewScenario(out var graph, new SerializableKeyValuePair(ChatCustomisation, "demo-llm-interview"));
            scenario.llmRequestsData = LlmRequests();
            scenario.llmRequestsData.chats = new List<LLMChatRequest>
            {
                Chat("open", LLMChatAction.ChatRequestType.Init, new LLMActionChatRoleplayInit { promptName = "roleplay_chat" }, ("message", ChatSaid), ("customisation", ChatCustomisation)),
                Chat("reply", LLMChatAction.ChatRequestType.Reply, new LLMActionChatRoleplayReply { promptName = "roleplay_chat" }, ("message", ChatSaid)),
            };
            CastAlexAndSam(scenario);
            var avatar = LlmAvatarChoice(graph);
            var stage = Stage(graph, "Staging");
            var spawn = Node<ControllerSpawnerNode>(graph, "ChatControls");
            Views.Set(spawn, "controllerPrefab", SpeechPrefabs.ChatController());
            var remove = Node<ControllerSpawnerNode>(graph, "RemoveChatControls");
            // ControlType is private to the node: its Destroy value, as the graph file holds it.
            var controlType = typeof(ControllerSpawnerNode).GetField("controlType", BindingFlags.Instance | BindingFlags.NonPublic).FieldType;
            Views.Set(remove, "controlType", System.Enum.Parse(controlType, "Destroy"));
            var script = Script("demo-chat", Section("reply", Part("alex", "Alex", 1f, "")));
            var speak = TtsVoice(graph, "AlexVoice", script, "reply", "alex", "en-GB-RyanNeural", "chat_reply");
            var watch = Node<WatchNode>(graph, "AlexSays");
            watch.script = script;
            watch.section = "reply";
            watch.showProgressControls = false;
            var shown = Popup(graph, "AlexWrites", "demo/llm/chat/written");
            var sorry = Popup(graph, "NoReply", "demo/llm/chat/none");
            var turn = ChatTurn(graph, "Open", "open", speak, sorry, remove);
            var next = ChatTurn(graph, "Reply", "reply", speak, sorry, remove);
            var finished = Finished(graph, "FinishedAfterReply");

            Link(Node<StartNode>(graph, "Start"), "exit", avatar);
            Link(avatar, "exit", stage);
            Link(stage, "exit", spawn);
            Link(spawn, "exit", turn);
            Link(speak, "trueExit", watch);
            Link(speak, "falseExit", shown);
            Link(watch, "exit", finished);
            Link(shown, "exit", finished);
            Link(finished, "falseExit", next);
            Link(finished, "trueExit", remove);
            Link(sorry, "exit", remove);
            Link(remove, "exit", End(graph));
            return scenario;
        }

        const string ChatSaid = "demo/llm/chat/said";
        const string ChatCustomisation = "demo/llm/chat/customisation";

        /// <summary>
        /// A turn of the chat: the user speaks, then (unless they pressed Finish) the chat request
        /// is sent, awaited and, when it came, saved; the reply goes to speak, a failure to sorry.
        /// </summary>
        static Node ChatTurn(BSNodeGraph graph, string name, string request, Node speak, Node sorry, Node finish)
        {
            var said = AnalysedRecording(graph, name + "Say", AnswerData("demo/llm/chat/say"), null);
            SaveTranscriptTo(said.recording, ChatSaid);
            // Finish, pressed on the user's turn, skips the recording.
            Views.Set(said.recording, "allowSkip", true);
            var finished = Finished(graph, name + "Finished");
            var send = Llm<LLMTriggerNode>(graph, name + "Send", request, true);
            var wait = Llm<LLMWaitNode>(graph, name + "Wait", request, true);
            wait.llmWaitConfig.loadingPopupID = "demo/llm/chat/wait";
            var arrived = Llm<BranchOnLLMResponseStateNode>(graph, name + "Arrived", request, true);
            var save = Llm<LLMProcessResponseNode>(graph, name + "Save", request, true);
            Link(said.stop, "exit", finished);
            Link(finished, "trueExit", finish);
            Link(finished, "falseExit", send);
            Link(send, "exit", wait);
            Link(wait, "exit", arrived);
            Link(arrived, "completedExit", save);
            Link(arrived, "failedExit", sorry);
            Link(save, "exit", speak);
            return said.start;
        }

        /// <summary>
        /// Whether the user pressed the chat controller's Finish button.
        /// </summary>
        static StateBranchNode Finished(BSNodeGraph graph, string name)
        {
            var node = Node<StateBranchNode>(graph, name);
            Views.Set(node, "key", "USER_REQUESTED_FINISH");
            Views.Set(node, "value", "true");
            return node;
        }

        static LLMChatRequest Chat(string id, LLMChatAction.ChatRequestType type, LLMChatActionData action, params (string parameter, string state)[] states)
        {
            return new LLMChatRequest
            {
                chatRequestID = id,
                chatAction = new LLMChatAction { chatRequestType = type, chatIdState = "chatId", stateIDs = LlmStates(states), ChatAction = action },
                chatResponse = new LLMChatResponse { ChatResponse = new LLMResponseChatRoleplayReply() },
            };
        }

        /// <summary>
        /// A spoken conversation: the user picks the scenario (a customisation of this unit), the
        /// avatar of it greets them, then each thing the user says or types gets the avatar's
        /// spoken answer, until the user leaves or the server ends the conversation; then the
        /// report of the conversation.
        /// </summary>
        static Scenario LlmConversation()
        {
            var scenario = NewScenario(out var graph);
            scenario.llmRequestsData = LlmRequests();
            scenario.llmRequestsData.conversation = new LLMConversation();
            CastAlexAndSam(scenario);
            var avatar = LlmAvatarChoice(graph);
            var choose = Node<GenericStepNode>(graph, "ChooseScenario");
            choose.prefab = CustomisationsSelection();
            var load = Node<CustomisationLoaderNode>(graph, "LoadScenario");
            var stage = Stage(graph, "Staging");
            var talk = Node<LLMConversationNode>(graph, "Conversation");
            Views.Set(talk, "introScript", Script("demo-conversation/intro", AvatarLines("intro")));
            Views.Set(talk, "exitScript", Script("demo-conversation/exit", AvatarLines("exit")));
            Views.Set(talk, "terminationScript", Script("demo-conversation/end", AvatarLines("end")));
            var report = Node<DynamicAnalyticsNode>(graph, "Report");
            var submit = Node<SubmissionNode>(graph, "Submit");
            var end = End(graph);

            Link(Node<StartNode>(graph, "Start"), "exit", avatar);
            Link(avatar, "exit", choose);
            Link(choose, "exit", load);
            Link(load, "exit", stage);
            Link(stage, "exit", talk);
            Link(talk, "exit", report);
            Link(talk, "restart", end);
            Link(report, "exit", submit);
            Link(submit, "exit", end);
            return scenario;
        }

        /// <summary>
        /// The "&lt;avatar&gt;_solo" sections of a conversation script for Alex and Sam, each
        /// line the term demo/llm/conversation/&lt;kind&gt;/&lt;avatar&gt;.
        /// </summary>
        static ScriptSection[] AvatarLines(string kind)
        {
            var sections = new List<ScriptSection>();
            foreach (string name in new[] { "Alex", "Sam" })
                sections.Add(Section(name + "_solo", Part(kind + name, name, 1f, Localisation.GetText("demo/llm/conversation/" + kind + "/" + name))));
            return sections.ToArray();
        }

        /// <summary>
        /// The review of the coach's evaluation: its feedback and its model answer, each panel
        /// rated by the user (terms "demo/llm/coach/analysis/&lt;panel&gt;/...").
        /// </summary>
        static AnalysisUIConfig CoachConfig()
        {
            var config = ScriptableObject.CreateInstance<AnalysisUIConfig>();
            Views.Set(config, "id", "demo/llm/coach");
            config.useSpeechRecognition = true;
            config.keywordBuckets = new string[0];
            config.scoreCriterias = new[]
            {
                new ScoreCriteria { id = "feedback", type = ScoreCriteriaType.LLMFeedback, parameters = "coach", gradeThresholds = new[] { 0.5f }, gradeTypesInOrder = new List<ScoreCriteria.GradeType> { ScoreCriteria.GradeType.PayAttention, ScoreCriteria.GradeType.Good } },
                new ScoreCriteria { id = "model", type = ScoreCriteriaType.LLMModelAnswer, parameters = "coach", gradeThresholds = new float[0], gradeTypesInOrder = new List<ScoreCriteria.GradeType> { ScoreCriteria.GradeType.Good } },
            };
            config.analysisPanels = new[]
            {
                new AnalysisPanel { id = "feedback", pageID = "coach", type = AnalysisPanelType.LLMFeedback, usingScoreCriterias = new[] { "feedback" }, useLLMFeedback = true, LLMFeedbackID = "coach/feedback" },
                new AnalysisPanel { id = "model", pageID = "coach", type = AnalysisPanelType.LLMModelAnswer, usingScoreCriterias = new[] { "model" }, useLLMFeedback = true, LLMFeedbackID = "coach/model" },
            };
            return config;
        }

        /// <summary>
        /// The user's rating of a part of the coach's evaluation, sent with the request's inference.
        /// </summary>
        static LLMFeedback Rating(string id, string part)
        {
            return new LLMFeedback { feedbackRequestID = id, requestID = "coach", feedbackData = new LLMFeedbackData { feedbackForPart = part } };
        }

        static AvatarSelectionNode LlmAvatarChoice(BSNodeGraph graph)
        {
            var node = Node<AvatarSelectionNode>(graph, "ChooseAvatar");
            Views.Set(node, "backButtonEnabled", false);
            return node;
        }

        static void SaveTranscriptTo(RecordingNode recording, string state)
        {
            Views.Set(recording, "saveTranscriptToState", true);
            Views.Set(recording, "transcriptStateKey", state);
        }

        /// <summary>
        /// An LLM node of the Action prompt type for a request, or of the Chat type for a chat
        /// request.
        /// </summary>
        static T Llm<T>(BSNodeGraph graph, string name, string request, bool chat = false) where T : StepNode
        {
            var node = Node<T>(graph, name);
            Views.Set(node, "promptType", chat ? LLMManager.PromptType.Chat : LLMManager.PromptType.Action);
            Views.Set(node, chat ? "llmChatRequestID" : "llmRequestID", request);
            if (node is LLMWaitNode wait)
                wait.llmWaitConfig = new LLMWaitConfig { loadingPopupSpawnTime = 0f };
            return node;
        }

        static LLMRequestsData LlmRequests(params LLMRequest[] requests)
        {
            var data = ScriptableObject.CreateInstance<LLMRequestsData>();
            data.requests = new List<LLMRequest>(requests);
            data.chats = new List<LLMChatRequest>();
            data.feedbacks = new List<LLMFeedback>();
            return data;
        }

        /// <summary>
        /// A request: its action, filled from the session states named for its parameters, and the
        /// response that reads the reply.
        /// </summary>
        static LLMRequest LlmRequest(string id, LLMActionData action, LLMResponseData response, params (string parameter, string state)[] states)
        {
            return new LLMRequest
            {
                requestID = id,
                action = new LLMAction { stateIDs = LlmStates(states), Action = action },
                response = new LLMResponse { Response = response },
            };
        }

        static List<StateData> LlmStates((string parameter, string state)[] states)
        {
            var list = new List<StateData>();
            foreach (var (parameter, state) in states)
                list.Add(new StateData { parameter = parameter, stateID = state });
            return list;
        }
    }
}
