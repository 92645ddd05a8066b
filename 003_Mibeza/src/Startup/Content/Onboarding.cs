namespace Mibeza.Startup
{
    /// <summary>
    /// The onboarding unit that ScenarioManager runs before the first module while onboarding is
    /// not complete.
    /// </summary>
    public static partial class DemoContent
    {
        static Scenario Onboarding(SequenceBank sequences)
        {
            var scenario = NewScenario(out var graph);
            var step = Node<GenericStepNode>(graph, "Step");
            step.prefab = LaunchPrefabs.Sequence<Sequence>("Step");
            Link(Node<StartNode>(graph, "Start"), "exit", step);
            Link(step, "exit", End(graph, true));
            return scenario;
        }
    }
}
