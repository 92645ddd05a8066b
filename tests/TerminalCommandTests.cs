/*
 * Checks that a config-setting terminal command, added once a Terminal component is created and a
 * frame runs, sets its value only when given exactly its accepted argument count.
 */
using CommandTerminal;
using Mibeza;
using UnityEngine;
using Xunit;

public class TerminalCommandTests
{
    [Fact]
    public void ConfigCommandRegisteredAtStartRunsOnlyWithItsArgumentCount()
    {
        EngineLoop.Reset();
        UnityEngine.Debug.writer = System.IO.TextWriter.Null;
        Terminal.Shell.Commands.Clear();
        new GameObject("terminal").AddComponent<Terminal>();
        EngineLoop.Frame();

        Terminal.Shell.RunCommand("SetConfig voice calm");
        Assert.False(Terminal.Shell.IsError);
        Assert.Equal("calm", ConfigManager.Get("voice"));

        // One and three arguments both bracket the two the command takes; each must fail and keep
        // the earlier value.
        foreach (var line in new[] { "SetConfig voice", "SetConfig voice loud now" })
        {
            Terminal.Shell.RunCommand(line);
            Assert.True(Terminal.Shell.IsError, line);
            Assert.Equal("calm", ConfigManager.Get("voice"));
        }
    }
}
