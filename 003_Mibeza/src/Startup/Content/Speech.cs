using System.Collections.Generic;
using Mibeza.Voice;
using XNode;

namespace Mibeza.Startup
{
    /// <summary>
    /// The demo units of speech and the LLM: voice commands; text to speech.
    /// </summary>
    public static partial class DemoContent
    {
        static partial void AddSpeechUnits(List<UnitInfo> units, SequenceBank sequences)
        {
            Bank(sequences, "WaitForSaidPhrase", SpeechPrefabs.WaitForSaidPhrase);
            units.Add(Unit("demo-voice-commands", Demos, VoiceCommands));
            units.Add(Unit("demo-tts", Demos, TextToSpeech));
            Bank(sequences, "LLMWait", SpeechPrefabs.LLMWait);
            units.Add(Unit("demo-llm-feedback", Demos, LlmFeedback));
            units.Add(Unit("demo-llm-chat", Demos, LlmChat));
            Bank(sequences, "LLMConversation", SpeechPrefabs.LLMConversation);
            units.Add(Unit("demo-llm-conversation", Demos, LlmConversation));
        }

        /// <summary>
        /// Say the phrase to go on, then answer a question by saying a button's label (with speech
        /// control on) or by clicking it.
        /// </summary>
        static Scenario VoiceCommands()
        {
            var scenario = NewScenario(out var graph);
            var phrase = Node<WaitForSaidPhraseNode>(graph, "SayYes");
            phrase.id = "demo/voice/phrase";
            var question = Node<GenericPopup>(graph, "LlmQuestion");
            question.prefab = SpeechPrefabs.Popup("LlmQuestion", "demo/voice/question/title", "demo/voice/question/text", "demo/voice/two", "demo/voice/three", "demo/voice/six");
            question.buttons = new List<string> { "two", "three", "six" };
            question.hasButtons = true;
            var right = SpeechPopup(graph, "Right", "demo/voice/right");
            var wrong = SpeechPopup(graph, "Wrong", "demo/voice/wrong");
            var end = End(graph);

            Link(Node<StartNode>(graph, "Start"), "exit", phrase);
            Link(phrase, "exit", question);
            Link(phrase, "skip", question);
            for (int i = 0; i < question.buttons.Count; i++)
                question.AddDynamicOutput(typeof(Empty), fieldName: "buttons " + i);
            Link(question, "buttons 0", wrong);
            Link(question, "buttons 1", right);
            Link(question, "buttons 2", wrong);
            Link(right, "exit", end);
            Link(wrong, "exit", end);
            return scenario;
        }

        /// <summary>
        /// The user says a sentence; Alex and then Sam say it back, each in a voice made for the
        /// line. Without a voice, a message says so.
        /// </summary>
        static Scenario TextToSpeech()
        {
            var scenario = NewScenario(out var graph);
            CastAlexAndSam(scenario);
            var stage = Stage(graph, "Staging");
            var said = AnalysedRecording(graph, "Say", AnswerData("demo/tts/say"), null);
            Views.Set(said.recording, "saveTranscriptToState", true);
            Views.Set(said.recording, "transcriptStateKey", "demo/tts/said");
            var script = Script("demo-tts", Section("echo", Part("alex", "Alex", 1f, ""), Part("sam", "Sam", 1f, "")));
            var alex = TtsVoice(graph, "AlexVoice", script, "echo", "alex", "en-US-JennyNeural", "demo/tts/said");
            var sam = TtsVoice(graph, "SamVoice", script, "echo", "sam", "en-GB-RyanNeural", "demo/tts/said");
            var watch = Node<WatchNode>(graph, "Echo");
            watch.script = script;
            watch.section = "echo";
            watch.showProgressControls = false;
            var noVoice = SpeechPopup(graph, "NoVoice", "demo/tts/noVoice");
            var end = End(graph);

            Link(Node<StartNode>(graph, "Start"), "exit", stage);
            Link(stage, "exit", said.start);
            Link(said.stop, "exit", alex);
            Link(alex, "trueExit", sam);
            Link(sam, "trueExit", watch);
            Link(watch, "exit", end);
            Link(alex, "falseExit", noVoice);
            Link(sam, "falseExit", noVoice);
            Link(noVoice, "exit", end);
            return scenario;
        }

        /// <summary>
        /// A GenerateAudioNode that speaks the text of a session state, with an Azure voice, into a
        /// part of the script.
        /// </summary>
        static GenerateAudioNode TtsVoice(BSNodeGraph graph, string name, Script script, string section, string part, string voice, string state)
        {
            var node = Node<GenerateAudioNode>(graph, name);
            Views.Set(node, "ttsService", GenerateAudioNode.TTSService.Azure);
            Views.Set(node, "state", state);
            Views.Set(node, "script", script);
            Views.Set(node, "sectionID", section);
            Views.Set(node, "partID", part);
            Views.Set(node, "azureSpeechSetup", AzureTextToSpeech.GetAzureTTSVoiceById(voice));
            return node;
        }

        /// <summary>
        /// A GenericPopup with its title, text and a Continue button.
        /// </summary>
        static GenericPopup SpeechPopup(BSNodeGraph graph, string name, string term)
        {
            var popup = Node<GenericPopup>(graph, name);
            popup.prefab = SpeechPrefabs.Popup(name, term + "/title", term + "/text", "CONTINUE");
            return popup;
        }
    }
}
