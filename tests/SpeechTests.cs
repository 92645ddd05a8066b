/*
 * Drives the app through whole demo units with scripted commands (clicks, waits, said words,
 * typing) and checks the screen text, session states, the log and files the backend writes. The
 * helpers walk from launch to content selection, page to a unit and start it, and run one
 * recording turn. Each test then follows the user's path, including failure branches reached by
 * pointing the LMS endpoint at a refusing local server or at an address that gives no answer.
 */
using System;
using System.IO;
using System.Linq;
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
        // Selections are reset and onboarding is skipped before the clicks, so every test reaches
        // content selection from the same state.
        ContentTracker.ResetSelections();
        ConfigManager.Set("skipOnboarding", "true");
        // A click with no label passes the logo, Yes accepts the EULA, and Cancel leaves the
        // access code step; StartTests shows this path ends in Demo mode.
        app.Do("click", "click Yes", "click Cancel");
        app.Until("[Menu]");
        UserProfileManager.Instance.userProfile.SetAvatar("Alex");
        return app;
    }

    /// <summary>
    /// From content selection to the given card (paging forward, then back), then its Start.
    /// </summary>
    static string StartUnit(App app, string card)
    {
        app.Page(card);
        // The three-second wait lets the unit's first step appear, and the returned screen is what
        // callers search.
        return app.Do("click Start", "wait 3");
    }

    /// <summary>
    /// The Recording step: start, the countdown, the words said (none when null), stop.
    /// </summary>
    static string Say(App app, string words)
    {
        app.Until("[Start recording]");
        // The four-second wait covers the countdown before speaking, and the later waits let the
        // recording stop and be processed.
        app.Do("click Start recording", "wait 4");
        if (words != null)
            app.Do("say " + words);
        return app.Do("wait 1", "click Stop recording", "wait 3");
    }

    static string State(string key)
    {
        // Reads from the scenario singleton's current session, so it only works while a unit is
        // running.
        return Singleton<ScenarioManager>.Instance.currentSession.GetState(key);
    }

    [Fact]
    public void SaidPhraseGoesOnAndSaidLabelPressesItsButton()
    {
        using var app = Demo(new App(1f));
        app.Do("click Menu", "click Accessibility", "click Speech control", "click Apply");
        // The config check confirms that Apply stored the speech control setting.
        Assert.True(ConfigManager.GetBool("speechControl"));

        string phrase = StartUnit(app, "Voice commands");
        Assert.Contains("Say \"yes\" into the microphone to go on.", phrase);
        Assert.Contains("[Skip]", phrase);

        // Saying "yes" moves on from the prompt, and saying "three" presses the button labelled
        // Three, which leads to the Right step.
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
        // A phrase other than yes keeps the step at SayYes, and only Skip moves it on.
        Assert.Contains("step: SayYes", app.Do("say stop", "wait 3"));
        Assert.Contains("How many sides has a triangle?", app.Do("click Skip", "wait 2"));
        Assert.Contains("Not quite", app.Do("click Two"));
        Assert.Contains("step: ContentSelection", app.Do("click Continue", "wait 3"));

        // Without voice recognition the phrase cannot be heard: the step goes on after its wait.
        app.Do("SetConfig privacy/voiceRecognition false");
        Assert.Contains("step: SayYes", StartUnit(app, "Voice commands"));
        // Five seconds is enough for the step's own wait to run out and show the question.
        Assert.Contains("How many sides has a triangle?", app.Do("wait 5"));
    }

    [Fact]
    public void CoachFeedbackIsAwaitedSavedShownAndRatedButNotReusedForASilentAnswer()
    {
        using var app = Demo(new App(1f));
        Assert.Contains("Choose your avatar", StartUnit(app, "Feedback from the coach"));
        Assert.Contains("Tell me about a time you solved a problem at work.", app.Do("click Select", "wait 8"));

        app.Until("[Start recording]");
        // The recording is done inline rather than with Say, so the "reading your answer" message
        // can be caught before any further wait.
        app.Do("click Start recording", "wait 4", "say yes please two three", "wait 1", "click Stop recording");
        app.Until("The coach is reading your answer");
        string breakdown = app.Until("Your answer, step by step");
        // The reply's fields are stored as session states, and the breakdown shows the situation
        // state after its label.
        string situation = State("STAR_situation");
        Assert.False(string.IsNullOrWhiteSpace(situation), "the reply's fields were not stored");
        Assert.Contains("Situation: " + situation, breakdown);

        Assert.Contains("[A model answer]", app.Do("click Continue"));
        string feedback = app.Do("click Feedback");
        Assert.Contains("You answered in", feedback);
        Assert.Contains("[Helpful]", feedback);
        app.Do("click Helpful", "click Back", "click A model answer", "click Not helpful", "click Back");
        // Each rating must appear in the backend's JSON lines file, with the part rated next to
        // the thumbs value.
        string ratings = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("MIBEZA_DATA_PATH"), "backend", "llm-feedback.jsonl"));
        Assert.Contains("\"feedbackForPart\":\"feedback\",\"userFeedback\":\"ThumbsUp\"", ratings);
        Assert.Contains("\"feedbackForPart\":\"model_answer\",\"userFeedback\":\"ThumbsDown\"", ratings);

        // Nothing said the second time: the requests are refused, and the first reply is not shown again.
        app.Do("click Continue");
        app.Until("step: ContentSelection");
        StartUnit(app, "Feedback from the coach");
        app.Do("click Select");
        app.Until("[Start recording]");
        // Say with null records silence, and reaching NoFeedback with its message shows the first
        // reply was not shown again.
        Say(app, null);
        Assert.Contains("The coach could not read your answer just now.", app.Until("step: NoFeedback"));
    }

    [Fact]
    public void CoachFailureReplyTakesTheFailedBranch()
    {
        using var app = Demo(new App(1f));
        // The local server answers every request with 503 and a MODEL_BUSY error body.
        using var busy = new LocalServer(request => (503, "{\"error\":{\"code\":\"MODEL_BUSY\",\"msg\":\"The model is busy.\",\"statusCode\":\"503\"}}"));
        StartUnit(app, "Feedback from the coach");
        app.Do("click Select", "wait 8", "click Start recording", "wait 4", "say yes please", "wait 1");
        // The endpoint is switched after the words are said but before Stop, so the request made
        // on stopping goes to the busy server.
        ConfigManager.Set("LMS/endpoint", busy.Url);
        app.Do("click Stop recording", "wait 3");

        string none = app.Do("wait 2");
        Assert.Contains("step: NoFeedback", none);
        Assert.Contains("The coach could not read your answer just now.", none);
        // The "star" request's response carries Failed status and the error code from the body,
        // and no situation state was stored.
        var reply = Mibeza.LLM.LLMManager.Instance.GetLLMRequest("star").response.Response;
        Assert.Equal(Mibeza.LLM.LLMResponseStatus.Failed, reply.status);
        Assert.Equal("MODEL_BUSY", reply.error.code);
        Assert.True(string.IsNullOrEmpty(State("STAR_situation")));
    }

    /// <summary>
    /// The part of the script that a step of the current unit plays.
    /// </summary>
    static SpeechPart Part(string watch, string part)
    {
        // The node is found by name in the current scenario's graph; First throws if no node has
        // that name.
        var node = (WatchNode)ScenarioManager.Instance.CurrentScenario.graph.nodes.First(n => n.name == watch);
        // The part is looked up by the node's section ID, then by part ID inside that section.
        return node.script.GetSectionUsingID(node.section).GetByID(part);
    }

    [Fact]
    public void ChatOpensThenRepliesUnderItsIdAndAlexSaysEachReply()
    {
        using var app = Demo(new App(1f));
        Assert.Contains("Choose your avatar", StartUnit(app, "Chat with Alex"));
        app.Do("click Select");
        string turn = app.Until("Say something to Alex.");
        Assert.Contains("[Speak]", turn);
        Assert.Contains("[Finish]", turn);

        Say(app, "yes please");
        // The reply and chat ID are read from session states; the same ID after the second turn
        // shows both replies belong to one chat.
        string reply = State("chat_reply");
        string chat = State("chatId");
        Assert.StartsWith("You said:", reply);
        Assert.False(string.IsNullOrEmpty(chat), "the opening reply gave no chat id");
        app.Until(reply);
        var spoken = Part("AlexSays", "alex");
        // The avatar's part holds the reply as its first caption, and audio longer than a second
        // shows the reply was voiced.
        Assert.Equal(reply, spoken.captions[0].part);
        Assert.True(spoken.scriptAudio[0].clip.length > 1f, "Alex's reply has no voice");

        app.Until("Your turn: press Speak");
        app.Do("click Speak", "wait 4", "say sorry", "wait 1", "click Stop", "wait 3");
        app.Until("sorry");
        Assert.Equal(chat, State("chatId"));
        Assert.Contains("sorry", State("chat_reply"));

        app.Until("Your turn: press Speak");
        app.Do("click Finish");
        app.Until("step: ContentSelection");

        // Finish on a typed turn ends the chat too.
        app.Do("click Menu", "click Accessibility", "click Voice alternative input", "click Apply");
        StartUnit(app, "Chat with Alex");
        app.Do("click Select");
        app.Until("[Start typing]");
        app.Do("click Finish");
        app.Until("step: ContentSelection");
    }

    [Fact]
    public void TypedConversationWithTheScenarioAvatarIsSpokenSurvivesAFailedReplyEndsByTheServerAndIsReported()
    {
        using var app = Demo(new App(1f));
        // Voice alternative input makes the turns typed, through Type and the type command.
        app.Do("click Menu", "click Accessibility", "click Voice alternative input", "click Apply");
        StartUnit(app, "Conversation practice");
        app.Do("click Select");
        Assert.Contains("Job interview", app.Until("[Choose]"));
        app.Do("click Choose");

        // The scenario's avatar greets the user, then says the scenario's opening line.
        app.Until(CustomisationsStorage.GetCurrentCustomisationValue<string>("chatInitialMessage"), 30);
        app.Until("Your turn: press Type", 30);
        // The first avatar in the current customisation must have its voice in the text-to-speech
        // bank, and its localised intro must be in the report transcript under its ID.
        var avatar = CustomisationsStorage.GetCurrentCustomisationValue<CharacterInfo[]>("avatars")[0];
        Assert.True(TTSService.VoiceSupported(avatar.voiceID), "the voice bank lacks " + avatar.voiceID);
        var transcript = ReportManager.Instance.reportTranscript;
        Assert.Contains(transcript.parts, part => part.speakerId == avatar.avatarID && part.text == Localisation.GetText("demo/llm/conversation/intro/" + avatar.avatarName));

        app.Do("click Type", "type I enjoy solving hard problems", "click Submit");
        app.Until("You said: \"I enjoy solving hard problems\"");
        app.Until("Your turn: press Type");

        // A reply that gets no answer at all: the error, then the user's turn again.
        ConfigManager.Set("LMS/endpoint", "http://localhost:9");
        app.Do("click Type", "type Are you there", "click Submit");
        app.Until("The answer could not be fetched. Please say it again.");
        // The endpoint is pointed back at the app's backend before OK, so the next turn gets an
        // answer.
        ConfigManager.Set("LMS/endpoint", app.Backend.Url);
        app.Do("click OK");
        app.Until("Your turn: press Type");
        app.Do("click Type", "type Thank you, goodbye", "click Submit");
        // On the goodbye turn the server ends the chat: the avatar's localised closing line
        // appears and the unit reaches its report.
        app.Until(Localisation.GetText("demo/llm/conversation/end/" + avatar.avatarName), 30);
        app.Until("step: Report");

        Assert.True(LLMConversationSequence.LLMTerminatedChat);
        Assert.Contains(transcript.parts, part => part.text == "I enjoy solving hard problems");
        Assert.Contains(transcript.parts, part => part.speakerId == avatar.avatarID && part.text.StartsWith("You said: \"Thank you, goodbye\""));
        // The log must hold exactly three "Stopped collecting sample" lines across the three typed
        // turns.
        Assert.Equal(3, app.Log.Count(line => line.Contains("Stopped collecting sample")));
    }

    [Fact]
    public void SaidLineIsSpokenInTwoVoicesOrAMessageWhenSynthesisFails()
    {
        using var app = Demo(new App(1f));
        StartUnit(app, "Hear it spoken");
        app.Until("Say a short sentence for Alex and Sam to repeat.");
        Say(app, "yes please");
        app.Until("step: ContentSelection");
        // The Echo node in the log shows that the branch which speaks the line was taken.
        Assert.Contains(app.Log, line => line.Contains("User entered node Echo"));
        string said = State("demo/tts/said");
        foreach (string part in new[] { "alex", "sam" })
        {
            // Each voice's part carries the said text as its first caption, with audio longer than
            // 0.3 seconds.
            Assert.Equal(said, Part("Echo", part).captions[0].part);
            Assert.True(Part("Echo", part).scriptAudio[0].clip.length > 0.3f, part + " has no voice");
        }

        // With the text-to-speech key emptied, the same turn must lead to the NoVoice step and its
        // message.
        ConfigManager.Set("TTS_Azure/apikey", "");
        StartUnit(app, "Hear it spoken");
        app.Until("Say a short sentence for Alex and Sam to repeat.");
        Say(app, "yes please");
        Assert.Contains("The voices could not be made just now.", app.Until("step: NoVoice"));
    }
}
