using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.Startup
{
    public static partial class DemoContent
    {
        /// <summary>
        /// Seated as the avatar chosen first (a replay is watched from the user's seat), watch Alex
        /// and Sam's meeting twice: first flag the two moments that change who speaks
        /// (a click, or the Flag button), then judge them with Good and Poor; two lives a round.
        /// Each round ends on its results, whose rows replay their moment.
        /// </summary>
        static Scenario ObservationDemo()
        {
            var scenario = NewScenario(out var graph);
            CastAlexAndSam(scenario);
            var choose = Node<AvatarSelectionNode>(graph, "ChooseAvatar");
            Views.Set(choose, "backButtonEnabled", false);
            var stage = Stage(graph, "Staging");
            var node = Node<ObservationNode>(graph, "Observation");
            Views.Set(node, "addOnPrefabs", new GameObject[0]);
            node.observation = ScriptableObject.CreateInstance<ObservationData>();
            Views.Set(node.observation, "id", "demo-observation");
            node.observation.showInstructions = true;
            node.observation.characters = new[] { "Alex", "Sam" };
            node.observation.script = Script("demo-observation",
                Section("meeting",
                    Part("figures", "Alex", 3f, "Let us look at this month's figures."),
                    Part("interrupt", "Sam", 3f, "Sorry, can I just say one thing first?"),
                    Part("invite", "Alex", 5f, "Of course. Go ahead, Sam, we are listening."),
                    Part("deadline", "Sam", 3f, "Thank you. The deadline has moved to Friday.")));
            node.observation.rounds = new[]
            {
                Round(false, 2, Observed("interrupt", Observation.CategoryEnum.Neutral), Observed("invite", Observation.CategoryEnum.Neutral)),
                Round(true, 2, Observed("interrupt", Observation.CategoryEnum.Negative), Observed("invite", Observation.CategoryEnum.Positive)),
            };

            Link(Node<StartNode>(graph, "Start"), "exit", choose);
            Link(choose, "exit", stage);
            Link(stage, "exit", node);
            Link(node, "exit", End(graph));
            return scenario;
        }

        /// <summary>
        /// A round with lives: flagged with the on-screen Flag button (or a click), or categorised
        /// with the Good and Poor buttons; a replay plays the moment, then explains it.
        /// </summary>
        static ObservationRound Round(bool categorised, int lives, params Observation[] observations)
        {
            var round = ScriptableObject.CreateInstance<ObservationRound>();
            round.categorised = categorised;
            round.showNeutralButton = !categorised;
            round.useLives = true;
            round.roundLives = lives;
            round.categorisedOptions = new ObservationRound.CategorisedOptions { popupDisplayOptions = ObservationRound.PopupDisplayOptions.Text };
            round.observations = observations;
            round.replayResponse = ObservationRound.ReplayResponse.ScriptAndPopup;
            return round;
        }

        /// <summary>
        /// A moment to flag: the speech part of the same key, replayed with the part before it.
        /// </summary>
        static Observation Observed(string key, Observation.CategoryEnum category)
        {
            return new Observation
            {
                key = key,
                description = key,
                replayPoV = "",
                replayCameraDirection = new CameraInstruction(0, "", new CameraTransition(CameraTransitionType.None)),
                speechPartIDs = new[] { key },
                replayPreroll = 1,
                category = category,
            };
        }
    }
}
