/*
 * Tests the registry of named script targets. Lookups go by a target's current object name, so a
 * script trigger reaches the matching animator under its new name after a rename. A destroyed
 * target drops out after a frame. Rescan adds active targets that never registered themselves and
 * removes destroyed ones.
 */
using Mibeza;
using UnityEngine;
using Xunit;

public class ScriptTargetTests
{
    /// <summary>
    /// A target whose enable and destroy overrides do nothing, so the test can show it is not found
    /// until Rescan picks it up.
    /// </summary>
    public class UnregisteredTarget : ScriptTarget
    {
        public override void OnEnable()
        {
        }

        public override void OnDestroy()
        {
        }
    }

    public ScriptTargetTests()
    {
        // The registry is static, so it is cleared here to keep targets from earlier tests out of
        // Find; the null writer silences log output.
        EngineLoop.Reset();
        UnityEngine.Debug.writer = System.IO.TextWriter.Null;
        ScriptTarget.targets.Clear();
    }

    static Animator AnimatedTarget(string name)
    {
        var go = new GameObject(name);
        var animator = go.AddComponent<Animator>();
        go.AddComponent<AnimationTarget>();
        return animator;
    }

    static void Trigger(string target, string command)
    {
        // The command goes in the trigger's animationID, and the test reads it back as the
        // animator bool of the same name.
        TriggerManager.InitTrigger(new Trigger("") { triggerType = TriggerType.ScriptTarget, target = target, animationID = command });
    }

    [Fact]
    public void ScriptTriggerCommandsTheTargetFoundByItsCurrentName()
    {
        new GameObject("Scenario").AddComponent<ScenarioManager>();
        var door = AnimatedTarget("Door");
        var window = AnimatedTarget("Window");
        EngineLoop.Frame();

        Trigger("Door", "Open");
        Assert.True(door.GetBool("Open"));
        Assert.False(window.GetBool("Open"));

        door.gameObject.name = "FrontDoor";
        Trigger("FrontDoor", "Close");
        Assert.True(door.GetBool("Close"));
        Assert.Null(ScriptTarget.Find("Door"));

        Object.Destroy(door.gameObject);
        // The frame lets the destroy take effect, after which the old target is gone and the
        // untouched one is still found.
        EngineLoop.Frame();
        Assert.Null(ScriptTarget.Find("FrontDoor"));
        Assert.Same(window.GetComponent<ScriptTarget>(), ScriptTarget.Find("Window"));
    }

    [Fact]
    public void RescanAddsActiveTargetsAndDropsDestroyedOnes()
    {
        var anna = new GameObject("Anna").AddComponent<UnregisteredTarget>();
        var hidden = new GameObject("Hidden").AddComponent<UnregisteredTarget>();
        hidden.gameObject.SetActive(false);
        Assert.Null(ScriptTarget.Find("Anna"));

        ScriptTarget.Rescan();
        Assert.Same(anna, ScriptTarget.Find("Anna"));
        Assert.Null(ScriptTarget.Find("Hidden"));

        Object.Destroy(anna.gameObject);
        EngineLoop.Frame();
        ScriptTarget.Rescan();
        Assert.Empty(ScriptTarget.targets);
    }
}
