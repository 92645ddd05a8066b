using System.Collections.Generic;
using Mibeza.Avatars;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.AddressableAssets;
using XNode;

namespace Mibeza.Startup
{
    /// <summary>
    /// The demo units of a module's steps: a scripted scene (staging, camera, captions, watch,
    /// popup), a branching conversation, an observation, surveys with feedback and review, a quiz
    /// and the journal. The environment "DemoRoom" and the cast helpers here serve every unit that
    /// seats avatars.
    /// </summary>
    public static partial class DemoContent
    {
        /// <summary>
        /// The addressable scene of the demo room: the user's seat and two seats for the cast.
        /// </summary>
        public static readonly string DemoRoom = Guid("environment/DemoRoom");

        static partial void AddStepUnits(List<UnitInfo> units, SequenceBank sequences)
        {
            Addressables.RegisterScene(DemoRoom, BuildDemoRoom);
            Bank(sequences, "Staging", StepPrefabs.Staging);
            Bank(sequences, "Watch", StepPrefabs.Watch);
            Bank(sequences, "GenericCaptions", StepPrefabs.GenericCaptions);
            Bank(sequences, "Conversation", StepPrefabs.Conversation);
            Bank(sequences, "Observation", StepPrefabs.Observation);
            Bank(sequences, "Survey", StepPrefabs.Survey);
            Bank(sequences, "Feedback", StepPrefabs.Feedback);
            Bank(sequences, "Review", StepPrefabs.Review);
            Bank(sequences, "Evaluation", StepPrefabs.Evaluation);
            units.Add(Unit("demo-scene", Demos, SceneDemo));
            units.Add(Unit("demo-conversation", Demos, ConversationDemo));
            units.Add(Unit("demo-observation", Demos, ObservationDemo));
            units.Add(Unit("demo-survey", Demos, SurveyDemo));
            units.Add(Unit("demo-quiz", Demos, QuizDemo));
            units.Add(Unit("demo-journal", Demos, JournalDemo));
        }

        static void BuildDemoRoom()
        {
            var room = new GameObject("DemoRoom").transform;
            foreach (string seat in new[] { "UserSeat", "Seat1", "Seat2" })
            {
                var go = new GameObject(seat);
                go.transform.SetParent(room, false);
                var avatarSeat = go.AddComponent<AvatarSeat>();
                avatarSeat.seatingArea = new AvatarSeat.SeatingArea { SeatArea = "", SeatID = seat };
                // The placeholder avatars don't bend to sit: their pelvis stays 0.9 up, so the seat
                // is where a seated pelvis would be (its height and seatPelvisAdjust), and their
                // eye height when sitting is where their eyes are.
                avatarSeat.seatHeight = 0.8f;
            }
            room.Find("Seat1").localPosition = new Vector3(-0.8f, 0f, 2f);
            room.Find("Seat2").localPosition = new Vector3(0.8f, 0f, 2f);
        }

        /// <summary>
        /// Alex and Sam at the table, each looking at the other; the scene opens on the wide shot.
        /// </summary>
        static Scenario SceneDemo()
        {
            var scenario = Meeting(out var graph, out var stage);
            var camera = Node<CameraDirectionNode>(graph, "Camera");
            camera.cameraInstruction = new CameraInstruction(0, "sam-on-alex", new CameraTransition(CameraTransitionType.None));
            camera.waitForSeconds = 1f;
            var captions = Node<GenericCaptionsNode>(graph, "Captions");
            Views.Set(captions, "genericCaptions", new List<GenericCaption>
            {
                new GenericCaption { localisationID = "demo-scene/caption/room", duration = 2f },
                new GenericCaption { localisationID = "demo-scene/caption/listen", duration = 2f },
            });
            var watch = Node<WatchNode>(graph, "Watch");
            watch.script = Script("demo-scene",
                Section("intro",
                    Part("alex1", "Alex", 3f, "Hello, I am Alex. Welcome to the meeting."),
                    Part("sam1", "Sam", 3f, "And I am Sam. Let us begin.")));
            watch.section = "intro";
            watch.showProgressControls = false;
            var popup = Node<GenericPopup>(graph, "Popup");
            popup.prefab = StepPrefabs.Popup("Popup");
            popup.translationID = "demo-scene/popup";
            popup.buttons = new List<string> { "again", "continue" };
            popup.hasButtons = true;
            var end = End(graph);

            Link(stage, "exit", camera);
            Link(camera, "exit", captions);
            Link(captions, "exit", watch);
            Link(watch, "exit", popup);
            Buttons(popup);
            Link(popup, "buttons 0", watch);
            Link(popup, "buttons 1", end);
            return scenario;
        }

        /// <summary>
        /// A scenario in the demo room with Alex and Sam: its graph starts with their staging.
        /// </summary>
        static Scenario Meeting(out BSNodeGraph graph, out StagingNode stage)
        {
            var scenario = NewScenario(out graph);
            CastAlexAndSam(scenario);
            stage = Stage(graph, "Staging");
            Link(Node<StartNode>(graph, "Start"), "exit", stage);
            return scenario;
        }

        /// <summary>
        /// The "buttons N" ports of a GenericPopup, one for each of its buttons, as its node
        /// editor adds them.
        /// </summary>
        static void Buttons(GenericPopup popup)
        {
            for (int i = 0; i < popup.buttons.Count; i++)
                popup.AddDynamicOutput(typeof(Empty), XNode.Node.ConnectionType.Override, XNode.Node.TypeConstraint.None, "buttons " + i);
        }

        /// <summary>
        /// The cast of a demo unit: Alex and Sam, and the camera directions among them ("wide",
        /// "sam-on-alex", "alex-on-sam").
        /// </summary>
        static void CastAlexAndSam(Scenario scenario)
        {
            scenario.castGroups[0].cast = new[]
            {
                new CastMember { character = "Alex", bankID = "Alex" },
                new CastMember { character = "Sam", bankID = "Sam" },
            };
            var generic = ScriptableObject.CreateInstance<CameraDirectionBank>();
            generic.directions = new List<BaseCameraDirection>();
            var bank = ScriptableObject.CreateInstance<CameraDirectionBank>();
            bank.genericCameraDirections = generic;
            bank.directions = new List<BaseCameraDirection>
            {
                new DefaultCameraDirection { ID = "wide" },
                new POVCameraDirection("Sam", new List<string> { "Alex" }) { ID = "sam-on-alex" },
                new POVCameraDirection("Alex", new List<string> { "Sam" }) { ID = "alex-on-sam" },
            };
            scenario.cameraDirectionBank = bank;
        }

        /// <summary>
        /// A staging in the demo room: Alex in Seat1 and Sam in Seat2, looking at each other, the
        /// wide shot.
        /// </summary>
        static StagingNode Stage(BSNodeGraph graph, string name)
        {
            var node = Node<StagingNode>(graph, name);
            node.staging = new Staging
            {
                Scene = new AssetReference(DemoRoom),
                characters = new[] { "Alex", "Sam" },
                seats = new[] { "Seat1", "Seat2" },
                props = new Prop[0],
                characterInfo = new CharacterInfo[0],
                startDirectionsChoice = Staging.StartingDirectionChoice.Node,
                startAvatarDirection = new[]
                {
                    new AvatarDirection("Alex", "idle", "Sam", Emotions.Neutral, Stances.Neutral),
                    new AvatarDirection("Sam", "idle", "Alex", Emotions.Neutral, Stances.Neutral),
                },
                startTriggers = new Trigger[0],
                startCameraInstruction = new CameraInstruction(0, "wide", new CameraTransition(CameraTransitionType.None)),
            };
            return node;
        }

        static Script Script(string name, params ScriptSection[] sections)
        {
            var script = ScriptableObject.CreateInstance<Script>();
            script.name = name;
            script.localisedScripts = new List<Script.LocalisedVersion>();
            script.startAvatarDirection = new AvatarDirection[0];
            script.startTriggers = new Trigger[0];
            script.startCameraInstruction = new CameraInstruction(0, "", new CameraTransition(CameraTransitionType.None));
            script.sections = sections;
            return script;
        }

        static ScriptSection Section(string id, params SpeechPart[] parts)
        {
            return new ScriptSection { ID = id, parts = parts };
        }

        /// <summary>
        /// A line spoken by a character: a blank clip of the line's length, its caption at the
        /// start.
        /// </summary>
        static SpeechPart Part(string id, string character, float seconds, string line)
        {
            return new SpeechPart
            {
                id = id,
                character = character,
                transcript = line,
                captions = new List<SpeechPart.Caption> { new SpeechPart.Caption(line) },
                animations = new List<AvatarDirection>(),
                cameraInstructions = new List<CameraInstruction>(),
                triggers = new List<Trigger>(),
                audioType = SpeechPart.AudioTypes.Reference,
                scriptAudio = new List<SpeechPart.ScriptAudio>
                {
                    new SpeechPart.ScriptAudio { languageCode = "en", clip = AudioClip.Create(id, (int)(seconds * 16000), 1, 16000, false) },
                },
                parameteredAudio = new List<SpeechPart.ParameteredScriptAudio>(),
            };
        }
    }
}
