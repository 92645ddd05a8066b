/*
 * Builds the conversation demo unit. ConversationDemo takes the staged meeting from Meeting and
 * adds one ConversationNode that holds the asset MeetingConversation makes. That asset pairs a
 * script of one-part sections with a list of questions. Questions and answers point at those
 * sections by ID, so a section ID and the strings that name it have to change together.
 */
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.Startup
{
    public static partial class DemoContent
    {
        /// <summary>
        /// A meeting with Alex and Sam: the opening is asked again until it is right, the choice
        /// of where to start leads to Sam's report or to Alex's budget, and the review lists the
        /// wrong answers chosen, each with its replay.
        /// </summary>
        static Scenario ConversationDemo()
        {
            var scenario = Meeting(out var graph, out var stage);
            var node = Node<ConversationNode>(graph, "Conversation");
            node.conversationAddonsPrefabs = new List<GameObject>();
            node.conversation = MeetingConversation();
            var end = End(graph);

            Link(stage, "exit", node);
            Link(node, "exit", end);
            // A restart goes back through the staging node rather than straight into the
            // conversation, so the cast is staged again before the questions start over.
            Link(node, "restart", stage);
            return scenario;
        }

        static Conversation MeetingConversation()
        {
            var conversation = ScriptableObject.CreateInstance<Conversation>();
            Views.Set(conversation, "id", "demo-conversation");
            conversation.script = Script("demo-conversation",
                Section("greet", Part("greet", "Alex", 3f, "Good morning. How would you like to open the meeting?")),
                Section("greet-good", Part("greet-good", "Alex", 2f, "Thank you, that is a clear start.")),
                Section("greet-numbers", Part("greet-numbers", "Alex", 2f, "Could we have a word of introduction first?")),
                Section("greet-traffic", Part("greet-traffic", "Sam", 2f, "We all had a long drive, let us begin.")),
                Section("where", Part("where", "Sam", 3f, "Where shall we start?")),
                Section("report", Part("report", "Sam", 3f, "The report is ready. Shall I send it to everyone?")),
                Section("budget", Part("budget", "Alex", 3f, "The budget is tight this quarter.")),
                Section("thanks", Part("thanks", "Sam", 2f, "I will send it after the meeting.")),
                Section("ignored", Part("ignored", "Sam", 2f, "Oh. All right.")),
                Section("figures", Part("figures", "Alex", 2f, "I will send you the figures today.")),
                Section("problem", Part("problem", "Alex", 2f, "It is everyone's problem, I am afraid.")));
            // Each question's beforePlay names the section played before its answers are offered.
            // Each answer's reply names the section played after it is chosen. In "greet", one
            // answer scores 1 and two score 0. In "where", both answers have an empty reply, so
            // nothing plays and no feedback popup shows. Their nextQuestion alone picks the
            // branch: "report" or "budget".
            conversation.userDialog = new List<ConversationPart>
            {
                Question("greet", "greet", Answer("greet-good", 1), Answer("greet-numbers", 0), Answer("greet-traffic", 0)),
                Question("where", "where", Answer("", 1, "report"), Answer("", 1, "budget")),
                Question("report", "report", Answer("thanks", 1, "STOP"), Answer("ignored", 0)),
                Question("budget", "budget", Answer("figures", 1), Answer("problem", 0)),
            };
            // Randomised answers mean the options can appear in any order, so no question here
            // relies on the position of its correct answer.
            conversation.repeatUntilCorrectAnswer = true;
            conversation.randomiseAnswers = true;
            conversation.displayFinalReviewUI = true;
            conversation.cameraInstruction = new CameraInstruction(0, "", new CameraTransition(CameraTransitionType.None));
            return conversation;
        }

        static ConversationPart Question(string id, string beforePlay, params ConversationAnswer[] answers)
        {
            return new ConversationPart { ID = id, beforePlay = beforePlay, afterPlay = "", answers = answers };
        }

        /// <summary>
        /// An answer: the section its character replies with, its score, the part it leads to;
        /// its feedback popup follows the reply.
        /// </summary>
        static ConversationAnswer Answer(string reply, int score, string nextQuestion = "")
        {
            // The feedback popup follows the reply, so an answer with no reply gets no popup. For
            // example, Answer("", 1, "report") gets None, while Answer("greet-good", 1) gets Post.
            return new ConversationAnswer
            {
                scriptSectionID = reply,
                score = score,
                category = "",
                nextQuestion = nextQuestion,
                feedbackUIOptions = reply == "" ? ConversationAnswer.FeedbackUIOptions.None : ConversationAnswer.FeedbackUIOptions.Post,
            };
        }
    }
}
