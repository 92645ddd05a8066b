namespace Mibeza.Startup
{
    public static partial class DemoContent
    {
        /// <summary>
        /// Choose a quiz among the unit's customisations (demo-quiz in the backend's data), then
        /// answer its questions; a score under its pass percentage starts the quiz again.
        /// </summary>
        static Scenario QuizDemo()
        {
            var scenario = NewScenario(out var graph);
            var choose = Node<GenericStepNode>(graph, "ChooseQuiz");
            choose.prefab = CustomisationsSelection();
            var quiz = Node<EvaluationNode>(graph, "Quiz");
            Views.Set(quiz, "evaluationType", EvaluationType.Quiz);

            Link(Node<StartNode>(graph, "Start"), "exit", choose);
            Link(choose, "exit", quiz);
            Link(quiz, "exit", End(graph));
            return scenario;
        }
    }
}
