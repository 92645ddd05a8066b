using System.Collections.Generic;
using UnityEngine;

namespace Mibeza.Startup
{
    /// <summary>
    /// The demo unit of the tools: branches on the session's state, by key and by expression,
    /// and on the unit's customisation, each exit shown by a popup; the states each branch read
    /// are reported as scored activities.
    /// </summary>
    public static partial class DemoContent
    {
        static partial void AddToolUnits(List<UnitInfo> units, SequenceBank sequences)
        {
            units.Add(Unit("demo-state", Demos, StateBranches));
        }

        /// <summary>
        /// Each play counts an attempt, the learner answers how they feel, and the job interview's
        /// customisation asks for answers in the STAR structure: fewer than two attempts (key),
        /// confident and not nervous (expression), STAR answers (customisation key).
        /// </summary>
        static Scenario StateBranches()
        {
            var scenario = NewScenario(out var graph);
            var count = Node<SessionSumNode>(graph, "Count");
            Views.Set(count, "properties", new List<SessionSumNode.KeyValue> { new SessionSumNode.KeyValue { key = "attempts", value = 1 } });
            var feeling = Node<GenericPopup>(graph, "Feeling");
            feeling.prefab = StepPrefabs.Popup("Feeling");
            feeling.translationID = "demo-state/feeling";
            feeling.buttons = new List<string> { "confident", "nervous" };
            feeling.hasButtons = true;
            Buttons(feeling);

            var attempts = Node<StateBranchNode>(graph, "Attempts");
            Views.Set(attempts, "key", "attempts");
            Views.Set(attempts, "type", StateBranchNode.ComparisonType.IsLesser);
            Views.Set(attempts, "value", "2");
            var ready = Node<StateBranchNode>(graph, "Ready");
            Views.Set(ready, "useExpression", true);
            Views.Set(ready, "expression", "confident && !nervous");
            var customisation = Node<CustomisationLoaderNode>(graph, "Customisation");
            Views.Set(customisation, "overrideCurrentCustomisation", true);
            Views.Set(customisation, "overrideCustomisationID", "demo-llm-interview");
            var structure = Node<CustomisationStateBranchNode>(graph, "Structure");
            Views.Set(structure, "key", "responseStructure");
            Views.Set(structure, "value", "star");
            var end = End(graph, true);
            var activities = ScriptableObject.CreateInstance<ActivityEventsBank>();
            activities.payloads = new[]
            {
                new ActivityEventsBank.ActivityEventsPayload { id = "demo-state/attempts", states = new[] { "attempts" } },
                new ActivityEventsBank.ActivityEventsPayload { id = "demo-state/readiness", states = new[] { "confident", "nervous" } },
            };

            Link(Node<StartNode>(graph, "Start"), "exit", count);
            Link(count, "exit", attempts);
            Branch(graph, attempts, "demo-state/attemptsLeft", "demo-state/noAttempts", Score(graph, activities, "demo-state/attempts", feeling));
            Link(feeling, "buttons 0", Answer(graph, "Confident", "true", "false", ready));
            Link(feeling, "buttons 1", Answer(graph, "Nervous", "false", "true", ready));
            Branch(graph, ready, "demo-state/ready", "demo-state/notReady", Score(graph, activities, "demo-state/readiness", customisation));
            Link(customisation, "exit", structure);
            Branch(graph, structure, "demo-state/star", "demo-state/freeAnswers", end);
            return scenario;
        }

        /// <summary>
        /// Reports the states of the payload as a scored activity event, then goes on.
        /// </summary>
        static PostActivityScoreEventNode Score(BSNodeGraph graph, ActivityEventsBank activities, string id, XNode.Node next)
        {
            var score = Node<PostActivityScoreEventNode>(graph, id);
            score.activityEventsBank = activities;
            score.activityEventsID = id;
            Link(score, "exit", next);
            return score;
        }

        /// <summary>
        /// Saves the answer as the states confident and nervous, then goes on.
        /// </summary>
        static SetNode Answer(BSNodeGraph graph, string name, string confident, string nervous, XNode.Node next)
        {
            var answer = Node<SetNode>(graph, name);
            Views.Set(answer, "properties", new List<SetNode.KeyValue>
            {
                new SetNode.KeyValue { key = "confident", value = confident },
                new SetNode.KeyValue { key = "nervous", value = nervous },
            });
            Link(answer, "exit", next);
            return answer;
        }

        /// <summary>
        /// Each exit of the branch leads to its popup, and each popup on to the next node.
        /// </summary>
        static void Branch(BSNodeGraph graph, StateBranchNode branch, string trueTerm, string falseTerm, XNode.Node next)
        {
            var yes = Popup(graph, branch.name + "True", trueTerm);
            var no = Popup(graph, branch.name + "False", falseTerm);
            Link(branch, "trueExit", yes);
            Link(branch, "falseExit", no);
            Link(yes, "exit", next);
            Link(no, "exit", next);
        }
    }
}
