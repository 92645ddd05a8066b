using System.Collections.Generic;
using XNode;

namespace Mibeza.Startup
{
    /// <summary>
    /// The demo units of speech and the LLM: voice commands.
    /// </summary>
    public static partial class DemoContent
    {
        static partial void AddSpeechUnits(List<UnitInfo> units, SequenceBank sequences)
        {
            Bank(sequences, "WaitForSaidPhrase", SpeechPrefabs.WaitForSaidPhrase);
            units.Add(Unit("demo-voice-commands", Demos, VoiceCommands));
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
            var question = Node<GenericPopup>(graph, "Question");
            question.prefab = SpeechPrefabs.Popup("Question", "demo/voice/question/title", "demo/voice/question/text", "demo/voice/two", "demo/voice/three", "demo/voice/six");
            question.buttons = new List<string> { "two", "three", "six" };
            question.hasButtons = true;
            var right = Said(graph, "Right", "demo/voice/right");
            var wrong = Said(graph, "Wrong", "demo/voice/wrong");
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
        /// A GenericPopup with its title, text and a Continue button.
        /// </summary>
        static GenericPopup Said(BSNodeGraph graph, string name, string term)
        {
            var popup = Node<GenericPopup>(graph, name);
            popup.prefab = SpeechPrefabs.Popup(name, term + "/title", term + "/text", "CONTINUE");
            return popup;
        }
    }
}
