using Mibeza;
using Mibeza.Content;
using Xunit;

/// <summary>
/// Speech and the LLM as a user meets them in the demo units: a phrase said to go on and a button
/// pressed by saying its label; the coach's feedback on an answer; a chat and a spoken
/// conversation with an avatar; lines made into speech. Speech runs in real time, and the
/// recogniser is inexact, so the words said are short and distinct.
/// </summary>
public class SpeechTests
{
    /// <summary>
    /// From the logo to Demo mode's content selection, as a user who has been through the
    /// onboarding and chosen Alex as their avatar.
    /// </summary>
    static App Demo(App app)
    {
        ContentTracker.ResetSelections();
        ConfigManager.Set("skipOnboarding", "true");
        app.Do("click", "click Yes", "click Cancel");
        UserProfileManager.Instance.userProfile.SetAvatar("Alex");
        return app;
    }

    /// <summary>
    /// From content selection to the given card, then its Start.
    /// </summary>
    static string StartUnit(App app, string card)
    {
        for (int i = 0; i < 30 && !app.Screen.Contains("[" + card + "]"); i++)
            app.Do("click >");
        Assert.Contains("[" + card + "]", app.Screen);
        return app.Do("click Start", "wait 3");
    }

    [Fact]
    public void SaidPhraseGoesOnAndSaidLabelPressesItsButton()
    {
        using var app = Demo(new App(1f));
        app.Do("click Accessibility", "click Speech control", "click Apply");
        Assert.True(ConfigManager.GetBool("speechControl"));

        string phrase = StartUnit(app, "Voice commands");
        Assert.Contains("Say \"yes\" into the microphone to go on.", phrase);
        Assert.Contains("[Skip]", phrase);

        string question = app.Do("say yes", "wait 3");
        Assert.Contains("How many sides has a triangle?", question);
        Assert.Contains("[Three]", question);

        string answer = app.Do("say three", "wait 3");
        Assert.Contains("step: Right", answer);
        Assert.Contains("A triangle has three sides.", answer);
    }

    [Fact]
    public void PhraseNotSaidKeepsWaitingUntilSkippedOrEndsWithoutRecognition()
    {
        using var app = Demo(new App(1f));
        StartUnit(app, "Voice commands");
        Assert.Contains("step: SayYes", app.Do("say stop", "wait 3"));
        Assert.Contains("How many sides has a triangle?", app.Do("click Skip", "wait 2"));
        Assert.Contains("Not quite", app.Do("click Two"));
        Assert.Contains("step: ContentSelection", app.Do("click Continue", "wait 3"));

        // Without voice recognition the phrase cannot be heard: the step goes on after its wait.
        app.Do("SetConfig privacy/voiceRecognition false");
        Assert.Contains("step: SayYes", StartUnit(app, "Voice commands"));
        Assert.Contains("How many sides has a triangle?", app.Do("wait 5"));
    }
}
