/*
 * Builds the onboarding scenario as a node graph and the sequence prefabs its steps run.
 * Onboarding makes one script whose sections both the microphone check and the journal tutorial
 * look up by id, and creates a node per step. It then links them from Start through the IsVR
 * branch, where both exits meet at the controller tutorial, and on to a completed End. Each prefab
 * builder creates a sequence prefab, then adds dialogs, texts and child components and fills the
 * sequence's fields, many of them by name through Views.Set.
 */
using UnityEditor.Events;
using UnityEngine;

namespace Mibeza.Startup
{
    /// <summary>
    /// The onboarding unit that ScenarioManager runs before the first module while onboarding is
    /// not complete: in VR the calibration, then the controller tutorial (which skips itself on
    /// desktop), the microphone check, the voice tutorial and the journal tutorial. The check comes
    /// before the voice tutorial: it starts listening as it appears, and the voice tutorial's
    /// detector stops listening as it goes.
    /// </summary>
    public static partial class DemoContent
    {
        static Scenario Onboarding(SequenceBank sequences)
        {
            // The builder is passed as a method group, so the bank holds it under the name that
            // the ControllerTutorial node below also uses.
            Bank(sequences, "ControllerTutorial", ControllerTutorial);
            // Section ids such as "checkVoice/success" are looked up by the strings set in
            // CheckVoiceTutorial and OpenJournalTutorial, so a rename here must be matched there.
            var script = Script("Onboarding",
                Section("checkVoice/reminder1", Part("reminder1", "", 3f, "I can't hear you yet. Say something, for example your name.")),
                Section("checkVoice/reminder2", Part("reminder2", "", 3f, "Still nothing. Check that your microphone is on, then speak.")),
                Section("checkVoice/success", Part("success", "", 2f, "Great, I can hear you.")),
                Section("checkVoice/fail", Part("fail", "", 3f, "I still can't hear you. Check your microphone, then press Continue.")),
                Section("journal/open", Part("open", "", 3f, "Your journal keeps notes from each module. Open the menu and press Journal.")),
                Section("journal/reminder", Part("reminder", "", 2f, "Open the menu, then press Journal.")),
                Section("journal/inside", Part("inside", "", 3f, "Notes appear here as you go. Close the journal to carry on.")));

            // Every node below is added to the graph that NewScenario hands back through its out
            // parameter.
            var scenario = NewScenario(out var graph);
            // The last step asks the user to open the journal, so this scenario turns the journal
            // on.
            scenario.journalAvailable = true;
            var isVR = Node<AppBranchNode>(graph, "IsVR");
            Views.Set(isVR, "condition", AppBranchNode.ConditionType.IsVR);
            var calibration = Step(graph, "Calibration", Calibration());
            // Unlike the other steps, this node gets no prefab here.
            var controller = Node<ControllerTutorialNode>(graph, "ControllerTutorial");
            var checkVoice = Step(graph, "CheckVoiceTutorial", CheckVoiceTutorial(script));
            var voice = Step(graph, "VoiceTutorial", VoiceTutorial());
            var journal = Step(graph, "OpenJournalTutorial", OpenJournalTutorial(script));

            Link(Node<StartNode>(graph, "Start"), "exit", isVR);
            Link(isVR, "trueExit", calibration);
            // Outside VR the false exit skips calibration and goes straight to the controller
            // tutorial, where the VR path also arrives.
            Link(isVR, "falseExit", controller);
            Link(calibration, "exit", controller);
            Link(controller, "exit", checkVoice);
            Link(checkVoice, "exit", voice);
            Link(voice, "exit", journal);
            Link(journal, "exit", End(graph, true));
            return scenario;
        }

        /// <summary>
        /// Wraps a built prefab in a GenericStepNode so the step can be linked like any other node.
        /// </summary>
        static GenericStepNode Step(BSNodeGraph graph, string name, GameObject prefab)
        {
            var step = Node<GenericStepNode>(graph, name);
            step.prefab = prefab;
            return step;
        }

        /// <summary>
        /// The T-pose measure: its instructions, the ready button, the three tapes and their texts.
        /// </summary>
        static GameObject Calibration()
        {
            // Sequence<T> returns a prefab that carries a T component, which the next line fetches
            // to wire its fields.
            var prefab = LaunchPrefabs.Sequence<CalibrationSequence>("Calibration");
            var calibration = prefab.GetComponent<CalibrationSequence>();
            calibration.instructions1 = Views.Dialog(prefab.transform, "Instructions", 0);
            Views.Texts(calibration.instructions1.transform, "onboarding/calibration/header", "onboarding/calibration/text");
            calibration.readyButton = Views.Panel(prefab.transform, "Ready");
            // Unlike Views.Texts, which takes term keys, this call gets text that has already been
            // localised.
            calibration.triggerText = Views.Text(calibration.readyButton.transform, "Trigger", Localisation.GetText("onboarding/calibration/trigger"));
            calibration.measureText = Views.Text(prefab.transform, "Measure");
            calibration.shoulderMeasure = Views.Add<MeasuringTape>(prefab.transform, "ShoulderTape");
            calibration.armLeftMeasure = Views.Add<MeasuringTape>(prefab.transform, "LeftArmTape");
            calibration.armRightMeasure = Views.Add<MeasuringTape>(prefab.transform, "RightArmTape");
            return prefab;
        }

        static GameObject ControllerTutorial()
        {
            var prefab = LaunchPrefabs.Sequence<ControllerTutorialSequence>("ControllerTutorial");
            var dialog = Views.Dialog(prefab.transform, "Dialog", 1);
            Views.Texts(dialog.transform, "onboarding/controllers/header", "onboarding/controllers/text", "CONTINUE");
            // Views.Set assigns the field by its name string, so the name must match the
            // sequence's field exactly.
            Views.Set(prefab.GetComponent<ControllerTutorialSequence>(), "dialogUI", dialog);
            return prefab;
        }

        /// <summary>
        /// Say the phrase: the detector listens for it and tells the tutorial when it hears it.
        /// </summary>
        static GameObject VoiceTutorial()
        {
            var prefab = LaunchPrefabs.Sequence<VoiceTutorialSequence>("VoiceTutorial");
            var tutorial = prefab.GetComponent<VoiceTutorialSequence>();
            var detector = Views.Add<VoicePhraseDetector>(prefab.transform, "VoiceDetector");
            // An editor-only persistent listener is stored with the prefab, so the detector's
            // onTrigger still calls OnPhraseTrigger when the prefab is loaded later.
            UnityEventTools.AddVoidPersistentListener(detector.onTrigger, tutorial.OnPhraseTrigger);
            var panel = Views.Dialog(prefab.transform, "VoiceUI", 0);
            Views.Texts(panel.transform, "onboarding/voice/header", "onboarding/voice/text");
            // The phrase is stored as a term key, not as the words themselves.
            Views.Set(tutorial, "phrase", "onboarding/voice/phrase");
            Views.Set(tutorial, "voiceDetector", detector);
            Views.Set(tutorial, "voiceUI", panel);
            return prefab;
        }

        /// <summary>
        /// The microphone check: the recording dialog with its Continue, and the script's
        /// reminders, success and failure.
        /// </summary>
        static GameObject CheckVoiceTutorial(Script script)
        {
            var prefab = LaunchPrefabs.Sequence<CheckVoiceTutorialSequence>("CheckVoiceTutorial");
            var check = prefab.GetComponent<CheckVoiceTutorialSequence>();
            var dialog = Views.Dialog(prefab.transform, "Recording", 1);
            Views.Texts(dialog.transform, "onboarding/checkVoice/header", "onboarding/checkVoice/text", "CONTINUE");
            Views.Set(check, "recordingDialog", dialog);
            // The same Script instance goes to the journal tutorial, so both sequences read their
            // lines from one object.
            Views.Set(check, "script", script);
            Views.Set(check, "reminder1ScriptSection", "checkVoice/reminder1");
            Views.Set(check, "reminder2ScriptSection", "checkVoice/reminder2");
            Views.Set(check, "successScriptSection", "checkVoice/success");
            Views.Set(check, "failScriptSection", "checkVoice/fail");
            return prefab;
        }

        /// <summary>
        /// Builds the journal tutorial, which gets no dialog of its own: its three steps are the
        /// script sections set below.
        /// </summary>
        static GameObject OpenJournalTutorial(Script script)
        {
            var prefab = LaunchPrefabs.Sequence<OpenJournalTutorialSequence>("OpenJournalTutorial");
            var tutorial = prefab.GetComponent<OpenJournalTutorialSequence>();
            Views.Set(tutorial, "script", script);
            Views.Set(tutorial, "step1ScriptSection", "journal/open");
            Views.Set(tutorial, "step1ReminderScriptSection", "journal/reminder");
            Views.Set(tutorial, "step2ScriptSection", "journal/inside");
            return prefab;
        }
    }
}
