/*
 * Registers the analysis sequences and builds three demo scenarios as node graphs: two compared
 * recording takes, an answer graded on word count with a retry loop, and a gaze wait under body
 * tracking. Every scenario starts through Seated, and each recorded answer is wrapped by
 * AnalysedRecording between analysis start and stop nodes. AnswerData, AnalysisConfig and
 * Criterion create the assets that the nodes share, so one config object serves as the
 * recordings', grade's and review's config. Nodes are joined by port name, such as "exit",
 * "trueExit", "falseExit" and "buttons 0".
 */
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.Startup
{
    /// <summary>
    /// The demo units of recording and performance analysis: record, play back and compare two
    /// takes; an analysed, graded answer with its retry and review; a wait for the user's gaze.
    /// </summary>
    public static partial class DemoContent
    {
        /// <summary>
        /// Each sequence prefab is banked under its name before the three units are added to the
        /// Demos group.
        /// </summary>
        static partial void AddAnalysisUnits(List<UnitInfo> units, SequenceBank sequences)
        {
            Bank(sequences, "Recording", AnalysisPrefabs.Recording);
            Bank(sequences, "Playback", AnalysisPrefabs.Playback);
            Bank(sequences, "WaitForGaze", AnalysisPrefabs.WaitForGaze);
            Bank(sequences, "AnalysisReview", AnalysisPrefabs.AnalysisReview);
            Bank(sequences, "DynamicAnalytics", AnalysisPrefabs.DynamicAnalytics);
            units.Add(Unit("demo-recording", Demos, RecordingDemo));
            units.Add(Unit("demo-analysis", Demos, AnalysisDemo));
            units.Add(Unit("demo-gaze", Demos, GazeDemo));
        }

        /// <summary>
        /// Two takes of one answer, the first played back, then the louder one named.
        /// </summary>
        static Scenario RecordingDemo()
        {
            var scenario = NewScenario(out var graph);
            CastAlexAndSam(scenario);
            var data = AnswerData("demo-recording/answer");
            // Playback and the comparison read both take IDs from this one data object, so takes
            // must not be cleared before the second recording.
            data.clearRecordingTakesBeforeRecording = false;

            var first = AnalysedRecording(graph, "FirstTake", data, "first");
            var second = AnalysedRecording(graph, "SecondTake", data, "second");
            var playback = Node<PlaybackNode>(graph, "Playback");
            playback.recordingData = data;
            // Views.Set assigns fields by name; here playback is pinned to the "first" take rather
            // than the default one.
            Views.Set(playback, "overrideTakeID", true);
            Views.Set(playback, "takeID", "first");
            var compare = Node<GenericStepNode>(graph, "Compare");
            compare.prefab = LaunchPrefabs.Sequence<CompareRecordingTakesSequence>("CompareTakes");
            Views.Set(compare.prefab.GetComponent<CompareRecordingTakesSequence>(), "recordingData", data);
            // The comparison gets both take IDs, in the same order they were recorded.
            Views.Set(compare.prefab.GetComponent<CompareRecordingTakesSequence>(), "recordingTakesIDs", new[] { "first", "second" });

            var louder = Node<StateBranchNode>(graph, "Louder");
            // The branch tests the "takeIDHighestVolume" key against "first": on a match trueExit
            // leads to FirstLouder, otherwise falseExit leads to SecondLouder.
            Views.Set(louder, "key", "takeIDHighestVolume");
            Views.Set(louder, "value", "first");
            var firstLouder = Exercise(graph, "FirstLouder", "demo-recording/firstLouder");
            var secondLouder = Exercise(graph, "SecondLouder", "demo-recording/secondLouder");
            var end = End(graph);

            // True inserts avatar selection before staging.
            Seated(graph, first.start, true);
            Link(first.stop, "exit", second.start);
            Link(second.stop, "exit", playback);
            Link(playback, "exit", compare);
            Link(compare, "exit", louder);
            Link(louder, "trueExit", firstLouder);
            Link(louder, "falseExit", secondLouder);
            // Both outcomes end on the exercise's first button.
            Link(firstLouder, "buttons 0", end);
            Link(secondLouder, "buttons 0", end);
            return scenario;
        }

        /// <summary>
        /// An analysed answer graded on its word count: enough words lead to the review, too few to
        /// a second attempt, graded on its own.
        /// </summary>
        static Scenario AnalysisDemo()
        {
            // The state keys "thanks" and "welcome" start at "0"; they share names with the
            // config's keyword buckets and the Semantic criterion's expression.
            var scenario = NewScenario(out var graph, new SerializableKeyValuePair("thanks", "0"), new SerializableKeyValuePair("welcome", "0"));
            CastAlexAndSam(scenario);
            // With criteria on, this full config is shared by both recordings, the grade node and
            // the review.
            var config = AnalysisConfig("demo-analysis", true);
            var answer = AnalysedRecording(graph, "Answer", AnswerData("demo-analysis/answer"), null, config);
            var retry = AnalysedRecording(graph, "Retry", AnswerData("demo-analysis/retry"), null, config);
            // The same add-on prefab instance is attached to both recordings.
            var phrases = PhrasesAddOn("demo-analysis/sets/");
            answer.recording.addOnPrefabs = new[] { phrases };
            retry.recording.addOnPrefabs = new[] { phrases };
            var grade = Node<AnalysisBranchNode>(graph, "Grade");
            grade.analysisUIConfig = config;
            grade.branchOnType = true;
            // The branch uses the "words" criterion (threshold 5, grades PayAttention then Good);
            // an answer of 3 words falls below 5, grades PayAttention and so takes falseExit.
            grade.criteriaToBranchFrom = ScoreCriteriaType.WordCount;
            grade.gradeType = ScoreCriteria.GradeType.Good;

            Seated(graph, answer.start, false);
            Link(answer.stop, "exit", grade);
            Link(grade, "falseExit", retry.start);
            // The retry leads back into the grade, so a too-short answer loops through retries
            // until it grades Good.
            Link(retry.stop, "exit", grade);
            var review = Node<AnalysisReviewNode>(graph, "Review");
            review.analysisUIConfig = config;
            Link(grade, "trueExit", review);
            Link(review, "exit", End(graph));
            return scenario;
        }

        /// <summary>
        /// Waits for the user's gaze during an analysis that tracks the body: on Alex's eyes, which
        /// the view is turned to, then on a door that is nowhere, until the wait times out. The
        /// eye contact criterion then takes the branch that a desktop run gives it: never measured
        /// there, it needs attention while head movement is on, and is passed over when it is off.
        /// </summary>
        static Scenario GazeDemo()
        {
            var scenario = NewScenario(out var graph);
            CastAlexAndSam(scenario);
            // With criteria off, the config starts with empty arrays; speech and prosody are then
            // switched off and body tracking on, leaving the eye contact criterion as the only
            // one.
            var config = AnalysisConfig("demo-gaze", false);
            config.useSpeechRecognition = false;
            config.useProsody = false;
            config.userBodyTracking = true;
            config.scoreCriterias = new[] { Criterion("eyes", ScoreCriteriaType.EyeContactTime, "", new[] { 0.5f }, ScoreCriteria.GradeType.PayAttention, ScoreCriteria.GradeType.Optimal) };
            config.analysisPanels = new[] { new AnalysisPanel { id = "eyes", pageID = "main", type = AnalysisPanelType.EyeContact, usingScoreCriterias = new[] { "eyes" } } };
            var start = Node<AnalysisControlNode>(graph, "StartAnalysis");
            start.nodeAction = AnalysisActionType.Start;
            start.analysisUIConfig = config;
            var camera = Node<CameraDirectionNode>(graph, "FaceAlex");
            // Turns the view to the "sam-on-alex" shot without a transition, waiting 1 second
            // before going on.
            camera.cameraInstruction = new CameraInstruction(0, "sam-on-alex", new CameraTransition(CameraTransitionType.None));
            camera.waitForSeconds = 1f;
            var eyes = Node<WaitForGazeNode>(graph, "LookAtAlex");
            eyes.gazeTargetID = "eyes";
            // The eyes target has 10 seconds before the node exits.
            eyes.exitAfter = 10f;
            var door = Node<WaitForGazeNode>(graph, "LookAtDoor");
            // No "door" gaze target exists on the placeholder avatars, so this wait plays a
            // reminder after 1 second and exits at 3 seconds.
            door.gazeTargetID = "door";
            door.playReminderAfter = 1f;
            door.exitAfter = 3f;
            var stop = Node<AnalysisControlNode>(graph, "StopAnalysis");
            stop.nodeAction = AnalysisActionType.Stop;
            var branch = Node<AnalysisBranchNode>(graph, "EyeContact");
            branch.analysisUIConfig = config;
            // The branch is taken on the "eyes" criterion, and only an Optimal grade takes
            // trueExit.
            branch.scoreCriteriaID = "eyes";
            branch.gradeType = ScoreCriteria.GradeType.Optimal;
            var good = Exercise(graph, "Good", "demo-gaze/good");
            var notMeasured = Exercise(graph, "NotMeasured", "demo-gaze/notMeasured");
            var end = End(graph);

            Seated(graph, start, false);
            Link(start, "exit", camera);
            Link(camera, "exit", eyes);
            Link(eyes, "exit", door);
            Link(door, "exit", stop);
            Link(stop, "exit", branch);
            Link(branch, "trueExit", good);
            Link(branch, "falseExit", notMeasured);
            Link(good, "buttons 0", end);
            Link(notMeasured, "buttons 0", end);
            return scenario;
        }

        /// <summary>
        /// From the start the user (having chosen an avatar, to be played back in) takes their seat
        /// facing Alex and Sam, then goes on to the first step.
        /// </summary>
        static void Seated(BSNodeGraph graph, XNode.Node first, bool chooseAvatar)
        {
            // The path runs start, optional avatar choice, staging, then the first step.
            var stage = Stage(graph, "Staging");
            var start = Node<StartNode>(graph, "Start");
            if (chooseAvatar)
            {
                var choose = Node<AvatarSelectionNode>(graph, "ChooseAvatar");
                // The back button is turned off so the user can't leave the choice before staging.
                Views.Set(choose, "backButtonEnabled", false);
                Link(start, "exit", choose);
                Link(choose, "exit", stage);
            }
            else
            {
                Link(start, "exit", stage);
            }
            Link(stage, "exit", first);
        }

        /// <summary>
        /// Analysis started on the recording, the recording, analysis stopped.
        /// </summary>
        static (AnalysisControlNode start, RecordingNode recording, AnalysisControlNode stop) AnalysedRecording(BSNodeGraph graph, string name, RecordingData data, string takeID, AnalysisUIConfig config = null)
        {
            // StartOnRecording ties the analysis to the recording that follows.
            var start = Node<AnalysisControlNode>(graph, name + "Analysis");
            start.nodeAction = AnalysisActionType.StartOnRecording;
            // Without a config, each recording gets its own criteria-free config with the ID
            // "<data ID>/analysis".
            start.analysisUIConfig = config ?? AnalysisConfig(data.ID + "/analysis", false);
            var recording = Node<RecordingNode>(graph, name);
            recording.recordingData = data;
            // A null take ID leaves the recording's own take choice in place.
            if (takeID != null)
            {
                Views.Set(recording, "overrideTakeID", true);
                Views.Set(recording, "takeID", takeID);
            }
            var stop = Node<AnalysisControlNode>(graph, name + "Stop");
            stop.nodeAction = AnalysisActionType.Stop;
            Link(start, "exit", recording);
            Link(recording, "exit", stop);
            return (start, recording, stop);
        }

        /// <summary>
        /// A recording add-on that, when the take ends, adds a point to the session state of the
        /// phrase set (terms "&lt;prefix&gt;&lt;set&gt;") that the transcript matches most.
        /// </summary>
        static GameObject PhrasesAddOn(string prefix)
        {
            var prefab = EngineLoop.NewPrefab("PhrasesAddOn");
            var addOn = prefab.AddComponent<PhrasesAnalysisAddon>();
            // The prefix is stored as the add-on's localisation ID, with animation turned off.
            Views.Set(addOn, "localisationID", prefix);
            Views.Set(addOn, "shouldAnimate", false);
            return prefab;
        }

        static RecordingData AnswerData(string id)
        {
            var data = ScriptableObject.CreateInstance<RecordingData>();
            Views.Set(data, "id", id);
            // Answers are capped at 60 and watched by Sam; the three camera instructions are
            // empty, and takes start from a new container.
            data.maxResponseTime = 60;
            data.intendedWatcherAvatar = "Sam";
            data.recordCameraInstruction = new CameraInstruction(0, "", null);
            data.postRecordCameraInstruction = new CameraInstruction(0, "", null);
            data.postPlaybackCameraInstruction = new CameraInstruction(0, "", null);
            data.recordingTakeData = new RecordingTakes();
            return data;
        }

        /// <summary>
        /// The analysis of an answer: voice and transcript metrics, each criterion with its grade
        /// thresholds; the keyword buckets' terms are "&lt;id&gt;/&lt;bucket&gt;".
        /// </summary>
        static AnalysisUIConfig AnalysisConfig(string id, bool criteria)
        {
            var config = ScriptableObject.CreateInstance<AnalysisUIConfig>();
            Views.Set(config, "id", id);
            config.useSpeechRecognition = true;
            config.useProsody = true;
            // Empty arrays rather than nulls, so a criteria-free config still has every collection
            // set.
            config.keywordBuckets = new string[0];
            config.analysisPanels = new AnalysisPanel[0];
            config.scoreCriterias = new ScoreCriteria[0];
            if (!criteria)
                return config;
            // The bucket names match the state keys set in AnalysisDemo and the Semantic
            // expression below.
            config.keywordBuckets = new[] { "thanks", "welcome" };
            config.analysisPanels = new[]
            {
                new AnalysisPanel { id = "words", pageID = "main", type = AnalysisPanelType.WordCount, usingScoreCriterias = new[] { "words" } },
                new AnalysisPanel { id = "pitch", pageID = "main", type = AnalysisPanelType.PitchIntonation, usingScoreCriterias = new[] { "pitch" } },
                new AnalysisPanel { id = "volume", pageID = "main", type = AnalysisPanelType.MicrophoneVolumeAverage, usingScoreCriterias = new[] { "volume" } },
                new AnalysisPanel { id = "fillers", pageID = "main", type = AnalysisPanelType.FillerWords, usingScoreCriterias = new[] { "fillers" } },
            };
            // Each threshold list has one fewer entry than its grade list: fillers [1, 3] gives
            // Optimal below 1, Good between 1 and 3 and PayAttention above 3, while speed [60,
            // 200] marks both ends PayAttention around an Optimal middle.
            config.scoreCriterias = new[]
            {
                Criterion("words", ScoreCriteriaType.WordCount, "", new[] { 5f }, ScoreCriteria.GradeType.PayAttention, ScoreCriteria.GradeType.Good),
                Criterion("fillers", ScoreCriteriaType.FillerWordFrequency, "fillers", new[] { 1f, 3f }, ScoreCriteria.GradeType.Optimal, ScoreCriteria.GradeType.Good, ScoreCriteria.GradeType.PayAttention),
                Criterion("phrases", ScoreCriteriaType.PhraseCount, "phrases", new[] { 1f, 2f }, ScoreCriteria.GradeType.PayAttention, ScoreCriteria.GradeType.Good, ScoreCriteria.GradeType.Optimal),
                Criterion("names", ScoreCriteriaType.NameUseCount, "", new[] { 1f }, ScoreCriteria.GradeType.PayAttention, ScoreCriteria.GradeType.Optimal),
                Criterion("buckets", ScoreCriteriaType.Semantic, "gt(thanks,0)+gt(welcome,0)", new[] { 1f, 2f }, ScoreCriteria.GradeType.PayAttention, ScoreCriteria.GradeType.Good, ScoreCriteria.GradeType.Optimal),
                Criterion("speed", ScoreCriteriaType.WordSpeed, "", new[] { 60f, 200f }, ScoreCriteria.GradeType.PayAttention, ScoreCriteria.GradeType.Optimal, ScoreCriteria.GradeType.PayAttention),
                Criterion("pitch", ScoreCriteriaType.Pitch, "", new[] { 5f, 20f }, ScoreCriteria.GradeType.PayAttention, ScoreCriteria.GradeType.Good, ScoreCriteria.GradeType.Optimal),
                Criterion("volume", ScoreCriteriaType.MicrophoneVolumeAverage, "", new[] { -50f, -10f }, ScoreCriteria.GradeType.PayAttention, ScoreCriteria.GradeType.Optimal, ScoreCriteria.GradeType.PayAttention),
                Criterion("duration", ScoreCriteriaType.ResponseDuration, "", new[] { 2f, 30f }, ScoreCriteria.GradeType.PayAttention, ScoreCriteria.GradeType.Optimal, ScoreCriteria.GradeType.PayAttention),
                Criterion("eyes", ScoreCriteriaType.EyeContactTime, "", new[] { 0.5f }, ScoreCriteria.GradeType.PayAttention, ScoreCriteria.GradeType.Optimal),
                Criterion("body", ScoreCriteriaType.OpenBodyLanguage, "", new[] { 0.5f }, ScoreCriteria.GradeType.PayAttention, ScoreCriteria.GradeType.Optimal),
            };
            return config;
        }

        /// <summary>
        /// Grades are passed in the order they apply across the rising thresholds; every call here
        /// passes exactly one more grade than it has thresholds.
        /// </summary>
        static ScoreCriteria Criterion(string id, ScoreCriteriaType type, string parameters, float[] thresholds, params ScoreCriteria.GradeType[] grades)
        {
            return new ScoreCriteria
            {
                id = id,
                type = type,
                parameters = parameters,
                gradeThresholds = thresholds,
                gradeTypesInOrder = new List<ScoreCriteria.GradeType>(grades),
            };
        }
    }
}
