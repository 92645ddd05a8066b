/*
 * Runs sequence steps of a node graph frame by frame. Each test builds steps whose prefab carries
 * a Sequence, links their ports, plays the graph and steps the engine loop until the graph's
 * current node is the expected one. Warnings and errors logged along the way are collected, and
 * every test asserts there were none. The probe sequence shows a user skip refused, taken by the
 * sequence, or turned into cleanup and the skip port, and shows a sequence that leaves by itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mibeza;
using UnityEngine;
using Xunit;

public class SequenceTests : IDisposable
{
    /// <summary>
    /// Its timeline waits forever unless exitItself makes it call the owner's exit after one frame.
    /// The posts field counts post-timeline runs, and the two bool flags set the answers to a user
    /// skip.
    /// </summary>
    public class ProbeSequence : Sequence
    {
        public bool allowSkip = true;
        public bool handleSkip;
        public bool exitItself;
        public int posts;

        protected override IEnumerator TimelineCR()
        {
            yield return null;
            if (exitItself)
            {
                nodeOwner.OnExit();
                yield break;
            }
            while (true)
            {
                yield return null;
            }
        }

        protected override IEnumerator PostTimelineCR()
        {
            posts++;
            yield break;
        }

        public override bool AllowUserSkip() => allowSkip;

        protected override bool HandleUserSkip() => handleSkip;
    }

    readonly List<string> problems = new List<string>();
    readonly BSNodeGraph graph;

    public SequenceTests()
    {
        EngineLoop.Reset();
        UnityEngine.Debug.writer = System.IO.TextWriter.Null;
        Application.logMessageReceived += Log;
        new GameObject("Sequencer").AddComponent<StepSequencer>();
        graph = ScriptableObject.CreateInstance<BSNodeGraph>();
    }

    /// <summary>
    /// The log event is static, so each test instance removes its own handler.
    /// </summary>
    public void Dispose() => Application.logMessageReceived -= Log;

    void Log(string message, string stack, LogType type)
    {
        // Only plain Log messages are ignored, so warnings, errors and exceptions all count as
        // problems.
        if (type != LogType.Log)
        {
            problems.Add(message);
        }
    }

    GenericStepNode Step<T>(Action<T> setUp = null) where T : Sequence
    {
        var node = graph.AddNode<GenericStepNode>();
        // Each step gets its own prefab named after the sequence type. The sequence is added
        // before setUp runs, so the test can set its fields.
        node.prefab = EngineLoop.NewPrefab(typeof(T).Name);
        T sequence = node.prefab.AddComponent<T>();
        setUp?.Invoke(sequence);
        return node;
    }

    GenericStepNode Step()
    {
        return graph.AddNode<GenericStepNode>();
    }

    static void Link(XNode.Node from, string port, XNode.Node to)
    {
        from.GetOutputPort(port).Connect(to.GetInputPort("enter"));
    }

    [Fact]
    public void PauseRunsItsTimeThenTheGraphEntersTheNextStep()
    {
        var start = graph.AddNode<StartNode>();
        start.id = "";
        var pause = Step<PauseSequence>(p => p.duration = 0.5f);
        var next = Step();
        Link(start, "exit", pause);
        Link(pause, "exit", next);

        graph.Play();
        EngineLoop.Frame();

        Assert.Same(pause, graph.current);
        // One child under the sequencer is the running pause; the count back at zero one frame
        // after the graph moves on shows that the instance is removed.
        Assert.Equal(1, BSNode.Sequencer.transform.childCount);
        // The wait is bounded at 200 frames, and Time.time of at least 0.5 shows that the pause's
        // duration passed before it exited.
        Assert.True(EngineLoop.RunUntil(() => graph.current == next, 200));
        Assert.True(Time.time >= 0.5f);
        EngineLoop.Frame();
        Assert.Equal(0, BSNode.Sequencer.transform.childCount);
        Assert.Empty(problems);
    }

    [Fact]
    public void StepThatShouldSkipTakesSkipPortOrElseExit()
    {
        var first = Step<ControllerTutorialSequence>();
        var second = Step<ControllerTutorialSequence>();
        var notShown = Step();
        var last = Step();
        // Only second is wired on to last, so reaching last shows that first left through its skip
        // port rather than exit.
        Link(first, "skip", second);
        Link(first, "exit", notShown);
        Link(second, "exit", last);

        graph.PlayFrom(first);

        Assert.True(EngineLoop.RunUntil(() => graph.current == last, 10));
        Assert.Empty(problems);
    }

    [Fact]
    public void UserSkipIsRefusedOrTakenByTheSequenceElseCleansUpAndSkips()
    {
        var step = Step<ProbeSequence>();
        var skipped = Step();
        Link(step, "exit", Step());
        Link(step, "skip", skipped);
        graph.PlayFrom(step);
        EngineLoop.Frame();
        var probe = UnityEngine.Object.FindObjectOfType<ProbeSequence>();

        // With the skip refused, CanInterrupt is false. With handleSkip, the sequence takes the
        // skip itself, so the step stays current and no post-timeline runs.
        probe.allowSkip = false;
        Assert.False(step.CanInterrupt());
        step.SendInterrupt();
        probe.allowSkip = true;
        probe.handleSkip = true;
        step.SendInterrupt();
        EngineLoop.Frame();
        Assert.Same(step, graph.current);
        Assert.Equal(0, probe.posts);

        // When the skip is allowed but not handled, the step cleans up, running the post-timeline
        // once, then follows the skip port.
        probe.handleSkip = false;
        Assert.True(step.CanInterrupt());
        step.SendInterrupt();

        Assert.True(EngineLoop.RunUntil(() => graph.current == skipped, 10));
        Assert.Equal(1, probe.posts);
        Assert.Empty(problems);
    }

    [Fact]
    public void TimelineThatLeavesByItselfStillCleansUpButLeavesOnce()
    {
        var step = Step<ProbeSequence>(p => p.exitItself = true);
        var next = Step<ProbeSequence>();
        Link(step, "exit", next);
        Link(next, "exit", Step());

        graph.PlayFrom(step);
        var probe = UnityEngine.Object.FindObjectOfType<ProbeSequence>();
        // A condition that is never true just runs five frames.
        EngineLoop.RunUntil(() => false, 5);

        Assert.Same(next, graph.current);
        Assert.Equal(1, probe.posts);
        // Next is current, with one post-timeline run and one probe left, so the first step's
        // instance was removed and the step left only once.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<ProbeSequence>());
        Assert.Empty(problems);
    }
}
