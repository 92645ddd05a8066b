/*
 * Checks that a state branch node picks its exit by evaluating an expression over the current
 * session's states. A true result goes to the trueExit step, and a false result or a missing state
 * goes to falseExit. An expression that does not parse throws and leaves the branch as current.
 */
using System;
using System.Reflection;
using Mibeza;
using UnityEngine;
using Xunit;

public class StateBranchNodeTests
{
    private readonly BSNodeGraph graph = ScriptableObject.CreateInstance<BSNodeGraph>();
    private readonly Session session = new Session();
    private readonly GenericStepNode start, yes, no;
    private readonly StateBranchNode branch;

    public StateBranchNodeTests()
    {
        EngineLoop.Reset();
        UnityEngine.Debug.writer = System.IO.TextWriter.Null;
        var manager = new GameObject("scenario").AddComponent<ScenarioManager>();
        // The currentSession property is set by reflection, so the branch reads this test's
        // session.
        typeof(ScenarioManager).GetProperty("currentSession").SetValue(manager, session);
        start = graph.AddNode<GenericStepNode>();
        branch = graph.AddNode<StateBranchNode>();
        yes = graph.AddNode<GenericStepNode>();
        no = graph.AddNode<GenericStepNode>();
        start.GetOutputPort("exit").Connect(branch.GetInputPort("enter"));
        branch.GetOutputPort("trueExit").Connect(yes.GetInputPort("enter"));
        branch.GetOutputPort("falseExit").Connect(no.GetInputPort("enter"));
    }

    private StepNode Run(string expression)
    {
        // Expression mode and the expression are private fields, set by reflection before each
        // run.
        foreach (var (field, value) in new (string, object)[] { ("useExpression", true), ("expression", expression) })
        {
            typeof(StateBranchNode).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(branch, value);
        }
        graph.PlayFrom(start);
        // Leaving start enters the branch, which moves straight on to one of its exits.
        start.OnExit();
        return graph.current;
    }

    [Fact]
    public void ExpressionOverSessionStatesChoosesTheExit()
    {
        session.SetState("metBoss", "yes");
        session.SetState("late", "false");

        // Worked: metBoss is "yes" and late is "false", so metBoss && !late is true. AskedName was
        // never set and evaluates as false.
        Assert.Same(yes, Run("metBoss && !late"));
        Assert.Same(no, Run("metBoss && late"));
        Assert.Same(no, Run("metBoss && askedName"));
        // The chosen step was entered through its "enter" port.
        Assert.Equal("enter", no.inputPortName);
    }

    [Fact]
    public void ExpressionThatDoesNotParseLeavesNoExit()
    {
        Assert.ThrowsAny<Exception>(() => Run("metBoss &&"));
        Assert.Same(branch, graph.current);
    }
}
