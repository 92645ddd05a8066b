using System;
using System.IO;
using Xunit;

/// <summary>
/// A module's steps as a new user meets them in Demo mode's units: a scripted scene, a branching
/// conversation, an observation, surveys with feedback and review, a quiz and the journal.
/// </summary>
public class StepTests
{
    /// <summary>
    /// From the logo to Demo mode, then the unit's card and its Start.
    /// </summary>
    static string Start(App app, string title)
    {
        Mibeza.ConfigManager.Set("skipOnboarding", "true");
        string screen = app.Do("click", "click Yes", "click Cancel");
        for (int page = 0; page < 20 && !screen.Contains("[" + title + "]"); page++)
            screen = app.Do("click >");
        Assert.Contains("[" + title + "]", screen);
        return app.Do("click Start");
    }

    /// <summary>
    /// Waits, a second at a time, until the screen shows the text, then a second more for what
    /// shows it to settle (a dialog takes its buttons once it is fully shown).
    /// </summary>
    static string Until(App app, string text, int seconds = 20)
    {
        string screen = app.Screen;
        for (int i = 0; i < seconds && !screen.Contains(text); i++)
            screen = app.Do("wait 1");
        Assert.Contains(text, screen);
        app.Do("wait 1");
        return screen;
    }

    [Fact]
    public void SceneIsStagedThenPlaysWithCaptionsAndItsPopupLeavesByTheButtonChosen()
    {
        using var app = new App();
        Start(app, "A scripted scene");
        int begun = app.Log.Count;

        Until(app, "[You join Alex and Sam at the meeting table.]");
        Assert.Contains("Camera Direction played ID: sam-on-alex", string.Join("\n", app.Log));
        Until(app, "Hello, I am Alex.");
        Until(app, "And I am Sam.");
        Assert.Contains("[Watch again]", Until(app, "How did they open the meeting?"));

        app.Do("click Watch again");
        Until(app, "step: Watch");
        Until(app, "[Continue]");
        app.Do("click Continue");
        Until(app, "step: ContentSelection");
        Assert.DoesNotContain(app.Log.GetRange(begun, app.Log.Count - begun), line => line.Contains("Exception") || line.Contains("isn't connected"));
    }

    /// <summary>
    /// The events that the program posted to the backend replacement, one JSON object a line.
    /// </summary>
    static string[] Events()
    {
        string file = Path.Combine(Environment.GetEnvironmentVariable("MIBEZA_DATA_PATH"), "backend", "events.jsonl");
        return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
    }

    [Fact]
    public void ConversationAsksAgainAfterAWrongAnswerBranchesOnTheAnswerAndEndsWithItsReview()
    {
        using var app = new App();
        Start(app, "A branching conversation");
        int begun = app.Log.Count;

        Until(app, "[Introduce yourself and the agenda]");
        app.Do("click Jump straight into the numbers");
        Until(app, "Could we have a word of introduction first?");
        Assert.Contains("Starting with the numbers leaves people behind.", Until(app, "[Try again]"));
        app.Do("click Try again");
        Assert.Contains("[Jump straight into the numbers](off)", Until(app, "How do you open the meeting?"));
        app.Do("click Introduce yourself and the agenda");
        Assert.Contains("Well done", Until(app, "[Continue]"));
        app.Do("click Continue");

        Until(app, "[The budget]");
        app.Do("click The budget");
        Until(app, "Alex raises the budget.");
        app.Do("click Ask Alex for the figures");
        Until(app, "[Continue]");
        app.Do("click Continue");

        string review = Until(app, "Your answers");
        Assert.Contains("You jumped straight into the numbers\n    \u2717", review);
        Assert.DoesNotContain("You said the budget was not your problem", review);
        app.Do("click Continue");
        Until(app, "step: ContentSelection");
        string conversed = Array.Find(Events(), e => e.Contains("\"verb\":\"conversed\""));
        Assert.NotNull(conversed);
        Assert.Contains("greet", conversed);
        Assert.Contains("budget", conversed);
        Assert.DoesNotContain(app.Log.GetRange(begun, app.Log.Count - begun), line => line.Contains("Exception"));
    }
}
