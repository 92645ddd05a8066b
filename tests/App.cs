using System;
using System.Collections.Generic;
using System.IO;
using Backend;
using Mibeza;
using Mibeza.Example;
using UnityEngine;

/// <summary>
/// The program as a person runs it: the backend replacement on a free port, a fresh data folder,
/// scene 0 built by MainScene and loaded through the example's session; Do takes the lines a
/// person types (click, type, key, say, wait) and returns the screen that follows.
/// </summary>
public sealed class App : IDisposable
{
    public readonly List<string> Log = new List<string>();
    public readonly BackendHost Backend;
    readonly string data = Path.Combine(Path.GetTempPath(), "mibeza-test-" + Guid.NewGuid().ToString("N"));
    readonly StringWriter screen = new StringWriter();

    public string Screen { get; private set; }

    public App(float pace = 0.25f)
    {
        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("MIBEZA_DATA_PATH", data);
        ConfigManager.HardReset();
        AppSettings.Reset();
        UnityEngine.Debug.writer = TextWriter.Null;
        Application.logMessageReceived += OnLog;
        Backend = BackendServer.Start(0, Path.Combine(Root(), "stubs", "Backend", "data"), Path.Combine(data, "backend"));
        Host.Out = screen;
        Host.Pace = pace;
        Host.Start();
        foreach (string service in new[] { "Global", "Licensing", "LMS" })
            ConfigManager.Set(service + "/endpoint", Backend.Url);
        Screen = screen.ToString();
    }

    static string Root()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Mibeza.sln")))
            dir = dir.Parent;
        return dir.FullName;
    }

    void OnLog(string message, string stack, LogType type) => Log.Add(message);

    public string Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            screen.GetStringBuilder().Clear();
            Host.Run(line);
            Screen = screen.ToString();
        }
        return Screen;
    }

    /// <summary>
    /// Waits a second at a time, up to `seconds`, until the screen shows the text; fails without it.
    /// </summary>
    public string Until(string text, int seconds = 20)
    {
        for (int i = 0; i < seconds && !Screen.Contains(text); i++)
            Do("wait 1");
        Xunit.Assert.True(Screen.Contains(text), "'" + text + "' is not on the screen:\n" + Screen);
        return Screen;
    }

    /// <summary>
    /// Turns content selection's pages, forward then back, until the card with that title shows.
    /// </summary>
    public string Page(string card)
    {
        Until("[Start]");
        foreach (string turn in new[] { ">", "<" })
            for (int i = 0; i < 30 && !Screen.Contains("[" + card + "]") && Screen.Contains("[" + turn + "]"); i++)
                Do("click " + turn);
        Xunit.Assert.Contains("[" + card + "]", Screen);
        return Screen;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        EngineLoop.Reset();
        Backend.Dispose();
        ConfigManager.HardReset();
        Directory.Delete(data, true);
    }
}
