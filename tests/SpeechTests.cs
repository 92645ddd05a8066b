using System;
using System.IO;
using Mibeza;
using Mibeza.Content;
using Mibeza.Utility;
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

    /// <summary>
    /// The Recording step: start, the countdown, the words said (none when null), stop.
    /// </summary>
    static string Say(App app, string words)
    {
        Assert.Contains("[Start recording]", app.Screen);
        app.Do("click Start recording", "wait 4");
        if (words != null)
            app.Do("say " + words);
        return app.Do("wait 1", "click Stop recording", "wait 3");
    }

    static string State(string key)
    {
        return Singleton<ScenarioManager>.Instance.currentSession.GetState(key);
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

    [Fact]
    public void CoachFeedbackIsAwaitedSavedShownAndRated()
    {
        using var app = Demo(new App(1f));
        Assert.Contains("Choose your avatar", StartUnit(app, "Feedback from the coach"));
        Assert.Contains("Tell me about a time you solved a problem at work.", app.Do("click Select", "wait 8"));

        Assert.Contains("The coach is reading your answer", Say(app, "yes please two three"));
        string breakdown = app.Do("wait 3");
        Assert.Contains("Your answer, step by step", breakdown);
        string situation = State("STAR_situation");
        Assert.False(string.IsNullOrWhiteSpace(situation), "the reply's fields were not stored");
        Assert.Contains("Situation: " + situation, breakdown);

        Assert.Contains("[A model answer]", app.Do("click Continue"));
        string feedback = app.Do("click Feedback");
        Assert.Contains("You answered in", feedback);
        Assert.Contains("[Helpful]", feedback);
        app.Do("click Helpful", "click Back", "click A model answer", "click Not helpful", "click Back");
        string ratings = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("MIBEZA_DATA_PATH"), "backend", "llm-feedback.jsonl"));
        Assert.Contains("\"feedbackForPart\":\"feedback\",\"userFeedback\":\"ThumbsUp\"", ratings);
        Assert.Contains("\"feedbackForPart\":\"model_answer\",\"userFeedback\":\"ThumbsDown\"", ratings);
    }

    [Fact]
    public void CoachFailureReplyTakesTheFailedBranch()
    {
        using var app = Demo(new App(1f));
        using var busy = new LocalServer(request => (503, "{\"error\":{\"code\":\"MODEL_BUSY\",\"msg\":\"The model is busy.\",\"statusCode\":\"503\"}}"));
        StartUnit(app, "Feedback from the coach");
        app.Do("click Select", "wait 8", "click Start recording", "wait 4", "say yes please", "wait 1");
        ConfigManager.Set("LMS/endpoint", busy.Url);
        app.Do("click Stop recording", "wait 3");

        string none = app.Do("wait 2");
        Assert.Contains("step: NoFeedback", none);
        Assert.Contains("The coach could not read your answer just now.", none);
        var reply = Mibeza.LLM.LLMManager.Instance.GetLLMRequest("star").response.Response;
        Assert.Equal(Mibeza.LLM.LLMResponseStatus.Failed, reply.status);
        Assert.Equal("MODEL_BUSY", reply.error.code);
        Assert.True(string.IsNullOrEmpty(State("STAR_situation")));
    }
}
