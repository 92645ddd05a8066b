/*
 * Drives each Demo-mode unit from start to finish through an App. The App takes input lines such
 * as "click X" or "wait 1" and returns the screen as text. Tests assert on that text, on the App's
 * log and on engine objects read directly. Each test creates its own App in a using block and
 * reaches the unit's Start button through Start. Before each input it waits with Until for the
 * text that input depends on. Units that post to the backend are checked through Events and
 * Posted, which read the events file under MIBEZA_DATA_PATH after the unit has returned to content
 * selection.
 */
using System;
using System.IO;
using Mibeza;
using Mibeza.Content;
using Mibeza.Utility;
using Xunit;

/// <summary>
/// A module's steps as a new user meets them in Demo mode's units: a scripted scene, a branching
/// conversation, an observation, surveys with feedback and review, a quiz and the journal.
/// </summary>
public class StepTests
{
    /// <summary>
    /// From the logo to Demo mode, as a user who has been through the onboarding and chosen
    /// their avatar (with the settings lines, if any, typed at content selection), then the
    /// unit's card and its Start.
    /// </summary>
    static string Start(App app, string title, params string[] settings)
    {
        // ContentTracker keeps its selections in static state, so without this reset a choice made
        // in an earlier test could carry into this one.
        ContentTracker.ResetSelections();
        // Set before the first click so that the unit starts without the onboarding steps.
        ConfigManager.Set("skipOnboarding", "true");
        // The bare click leaves the logo, and Yes then Cancel answer, in that order, the prompts
        // that come before content selection.
        app.Do("click", "click Yes", "click Cancel");
        // [Menu] marks content selection, which the settings lines below need to be on screen.
        app.Until("[Menu]");
        // Settings are typed before the avatar and the card, so they are already in force when the
        // unit starts, as the captions test checks straight after Start.
        app.Do(settings);
        // The avatar is set on the profile directly instead of through the avatar screen.
        UserProfileManager.Instance.userProfile.SetAvatar("Alex");
        app.Page(title);
        return app.Do("click Start");
    }

    /// <summary>
    /// Waits, a second at a time, until the screen shows the text, then a second more for what
    /// shows it to settle (a dialog takes its buttons once it is fully shown).
    /// </summary>
    static string Until(App app, string text, int seconds = 20)
    {
        string screen = app.Until(text, seconds);
        app.Do("wait 1");
        return screen;
    }

    [Fact]
    public void SceneIsStagedThenPlaysWithCaptionsAndItsPopupLeavesByTheButtonChosen()
    {
        using var app = new App();
        Start(app, "A scripted scene");
        // Log lines before this index come from reaching the unit, so the last check in the test
        // looks only at lines logged after this point.
        int begun = app.Log.Count;

        Until(app, "[You join Alex and Sam at the meeting table.]");
        // The camera cue is checked in the log, not on screen, once the staging caption has shown.
        Assert.Contains("Camera Direction played ID: sam-on-alex", string.Join("\n", app.Log));
        Until(app, "Hello, I am Alex.");
        Until(app, "And I am Sam.");
        // The question popup must offer Watch again in the same screen that first shows the
        // question.
        Assert.Contains("[Watch again]", Until(app, "How did they open the meeting?"));

        // Watch again must take the scene back to its Watch step, and the Continue that follows
        // ends the unit at content selection.
        app.Do("click Watch again");
        Until(app, "step: Watch");
        Until(app, "[Continue]");
        app.Do("click Continue");
        Until(app, "step: ContentSelection");
        // Fails on any line since the unit began that mentions an exception or "isn't connected".
        // For example, with begun at 120 and Count at 150, it checks the 30 lines from 120 to 149.
        Assert.DoesNotContain(app.Log.GetRange(begun, app.Log.Count - begun), line => line.Contains("Exception") || line.Contains("isn't connected"));
    }

    /// <summary>
    /// The events that the program posted to the backend replacement, one JSON object a line.
    /// </summary>
    static string[] Events()
    {
        // Path.Combine throws ArgumentNullException when MIBEZA_DATA_PATH is unset, so the
        // variable must be set before these tests run.
        string file = Path.Combine(Environment.GetEnvironmentVariable("MIBEZA_DATA_PATH"), "backend", "events.jsonl");
        // No file yet means nothing was posted, and the empty array lets callers search without a
        // null check.
        return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
    }

    /// <summary>
    /// Once the unit has ended (back in content selection), the event of that verb that it posted.
    /// </summary>
    static string Posted(App app, string verb)
    {
        // Waiting for content selection first gives the unit time to post before the file is read.
        Until(app, "step: ContentSelection");
        // Matches the exact "verb":"..." pair with no spaces. Array.Find returns the first match,
        // so when several events share the verb, only the earliest is checked.
        string posted = Array.Find(Events(), e => e.Contains("\"verb\":\"" + verb + "\""));
        // A null here means no event of that verb was posted, and the test fails at this point
        // rather than later inside Contains.
        Assert.NotNull(posted);
        return posted;
    }

    [Fact]
    public void SceneWithCaptionsTurnedOffInTheSettingsShowsNoCaption()
    {
        using var app = new App();
        // Clicking Captions once flips it from its default, and Apply saves the change. The
        // assertion confirms it took effect before the scene plays.
        Start(app, "A scripted scene", "click Menu", "click Accessibility", "click Captions", "click Apply");
        Assert.False(AppSettings.CaptionsEnabled);

        // Every screen from the wait is kept, because a caption could appear and vanish between
        // two checks of the current screen.
        string watched = "";
        // Stops at the question or after 20 one-second waits, whichever comes first.
        for (int i = 0; i < 20 && !app.Screen.Contains("How did they open the meeting?"); i++)
            watched += app.Do("wait 1");
        Assert.Contains("step: Watch", watched);
        Assert.DoesNotContain("Hello, I am Alex.", watched);
        Assert.DoesNotContain("You join Alex and Sam", watched);
    }

    [Fact]
    public void ConversationAsksAgainAfterAWrongAnswerBranchesOnTheAnswerAndEndsWithItsReview()
    {
        using var app = new App();
        Start(app, "A branching conversation");
        int begun = app.Log.Count;

        Until(app, "[Introduce yourself and the agenda]");
        // The wrong option is chosen first so that the test sees the reply, the explanation and
        // Try again.
        app.Do("click Jump straight into the numbers");
        Until(app, "Could we have a word of introduction first?");
        Assert.Contains("Starting with the numbers leaves people behind.", Until(app, "[Try again]"));
        app.Do("click Try again");
        // After Try again, the wrong option is shown marked (off) while the right option is still
        // offered.
        Assert.Contains("[Jump straight into the numbers](off)", Until(app, "How do you open the meeting?"));
        app.Do("click Introduce yourself and the agenda");
        Assert.Contains("Well done", Until(app, "[Continue]"));
        app.Do("click Continue");

        // The second choice branches on topic, and The budget leads to Alex's line and its own
        // follow-up option.
        Until(app, "[The budget]");
        app.Do("click The budget");
        Until(app, "Alex raises the budget.");
        app.Do("click Ask Alex for the figures");
        Until(app, "[Continue]");
        app.Do("click Continue");

        string review = Until(app, "Your answers");
        // Each wrong choice appears in the review with a cross mark (U+2717) on the indented line
        // below it. An option that was never chosen must not appear.
        Assert.Contains("You jumped straight into the numbers\n    \u2717", review);
        Assert.Contains("You started with the budget rather than Sam's report\n    \u2717", review);
        Assert.DoesNotContain("You said the budget was not your problem", review);
        app.Do("click Continue");
        // The posted event must name both choices made, greet and budget.
        string conversed = Posted(app, "conversed");
        Assert.Contains("greet", conversed);
        Assert.Contains("budget", conversed);
        Assert.DoesNotContain(app.Log.GetRange(begun, app.Log.Count - begun), line => line.Contains("Exception"));
    }

    /// <summary>
    /// Reads rounds from the first ObservationSequence found in the scene. In the test below, index
    /// 0 is the round flagged by click and index 1 is the round flagged by category.
    /// </summary>
    static ObservationRound Round(int index)
    {
        return UnityEngine.Object.FindObjectOfType<ObservationSequence>().observationData.rounds[index];
    }

    [Fact]
    public void ObservationFlagsAMomentByClickAndByCategoryWithItsLivesAndReplaysItFromTheResults()
    {
        using var app = new App();
        Start(app, "An observation");
        int begun = app.Log.Count;

        // The observation asks for an avatar of its own, even though Start has already set one.
        Until(app, "Choose your avatar");
        app.Do("click Select");
        Until(app, "Click to start.");
        app.Do("click");
        // A round starts with 2 lives.
        Assert.Contains("Lives\n  2", Until(app, "[Flag]"));
        Until(app, "Let us look at this month's figures.");
        // A click during the figures line, before the moment, costs a life, so 2 becomes 1.
        Assert.Contains("Lives\n  1", app.Do("click"));
        Until(app, "Sorry, can I just say one thing first?");
        // This click lands during the interruption, so the first observation of round 0 is marked
        // detected.
        app.Do("click");
        Assert.True(Round(0).observations[0].detected);
        Until(app, "[Keep watching]");
        app.Do("click Keep watching");

        string results = Until(app, "Your observations");
        Assert.Contains("[Retry]", results);
        // A preroll longer than the parts before the moment replays from the first part.
        Round(0).observations[0].replayPreroll = 4;
        // Clicking the moment's name replays it. With the preroll of 4 set above, the replay shows
        // the interruption and then the moment's explanation.
        app.Do("click Sam interrupts Alex");
        Until(app, "Sorry, can I just say one thing first?");
        Until(app, "Sam cuts in before Alex has begun.");
        app.Do("click Continue");
        Until(app, "Your observations");
        app.Do("click Continue");

        // Round 1 starts again at 2 lives and offers category buttons such as Poor in place of
        // Flag.
        Assert.Contains("Lives\n  2", Until(app, "[Poor]"));
        Until(app, "Sorry, can I just say one thing first?");
        // Pressing Poor during the interruption takes the count from 2 to 1 and marks the first
        // observation as correctly observed. The second observation is never detected.
        Assert.Contains("Lives\n  1", app.Do("click Poor"));
        Assert.True(Round(1).observations[0].UserCorrectlyObserved());
        Assert.False(Round(1).observations[1].detected);
        Assert.Contains("Poor moments", Until(app, "Your observations"));
        app.Do("click Continue");
        Until(app, "step: ContentSelection");
        Assert.DoesNotContain(app.Log.GetRange(begun, app.Log.Count - begun), line => line.Contains("Exception"));
    }

    [Fact]
    public void ObservationOutOfLivesStopsFlaggingAndCanStartTheRoundAgain()
    {
        using var app = new App();
        Start(app, "An observation");

        Until(app, "Choose your avatar");
        app.Do("click Select");
        Until(app, "Click to start.");
        app.Do("click");
        Until(app, "Let us look at this month's figures.");
        // A Flag before the moment uses one of the two lives.
        Assert.Contains("Lives\n  1", app.Do("click Flag"));
        Until(app, "Sorry, can I just say one thing first?");
        // The second Flag uses the last life: the Flag button disappears and Keep watching is
        // shown.
        string outOfLives = app.Do("click Flag");
        Assert.Contains("Out of lives", outOfLives);
        Assert.Contains("[Keep watching]", outOfLives);
        Assert.DoesNotContain("[Flag]", outOfLives);

        // Start again goes back to the round's instructions while the sequencer stays on the
        // Observation step.
        app.Do("click Start again");
        Assert.Contains("Click to start.", Until(app, "[Instructions]"));
        Assert.Equal("Observation", Singleton<StepSequencer>.Instance.CurrentStep.name);
    }

    /// <summary>
    /// Rates each question of the survey on screen with the given scores.
    /// </summary>
    static void Rate(App app, params int[] scores)
    {
        // Each score first waits for Continue to show as (off), the state of a question not yet
        // rated. It then clicks the score and Continue, so each score in turn answers the next
        // question.
        foreach (int score in scores)
        {
            Until(app, "[Continue](off)");
            app.Do("click " + score, "click Continue");
        }
    }

    [Fact]
    public void SurveyRatingsAreKeptThenTheReviewListsTheLowestFirstJumpsToItsPracticeAndTheFeedbackIsSent()
    {
        using var app = new App();
        Start(app, "Rate and review your skills");

        // The first survey rates on a five-point scale.
        Assert.Contains("How clearly do you speak in meetings?", Until(app, "[1] [2] [3] [4] [5]"));
        Rate(app, 4, 2);
        // Ratings are kept in the session's SURVEYS state as JSON pairs of questionID and rating.
        string surveys = ScenarioManager.Instance.currentSession.GetState("SURVEYS");
        Assert.Contains("\"questionID\":\"clarity\",\"rating\":4", surveys);
        Assert.Contains("\"questionID\":\"listening\",\"rating\":2", surveys);

        // The trailing newline keeps this four-point row from matching the start of a five-point
        // row.
        Assert.Contains("Strongly disagree", Until(app, "[1] [2] [3] [4]\n"));
        // A rating of 1 here leads on to the tip, unlike the rating of 3 in the next test.
        Rate(app, 1);
        Until(app, "A tip before you start");
        app.Do("click Continue");

        Until(app, "Review your skills");
        app.Do("click Continue");
        Rate(app, 5, 1);
        string review = Until(app, "[Finish]");
        // The 3.0 shown agrees with the mean of the two review ratings: (5 + 1) / 2.
        Assert.Contains("3.0", review);
        // Lower-rated skills are listed first, so Listening must sit above Speaking clearly. The
        // review screen is passed as the failure message.
        Assert.True(review.IndexOf("[Listening]") < review.IndexOf("[Speaking clearly]"), review);
        app.Do("click Listening");
        Until(app, "Practise listening");
        app.Do("click Done");
        // After the practice, the listening question is asked again and rated 3.
        Assert.Contains("How well do you listen before you answer now?", Until(app, "[1] [2] [3] [4] [5]"));
        Rate(app, 3);
        Until(app, "[Finish]");
        app.Do("click Finish");

        // Submit stays (off) until an option has been chosen.
        Assert.Contains("[Submit](off)", Until(app, "What did you think of this unit?"));
        app.Do("click It was useful", "click I would like more examples", "click Submit");
        string feedback = Posted(app, "feedbacked");
        // Six rated events, one for each rating given: 4 and 2, then 1, then 5 and 1, then 3.
        Assert.Equal(6, Array.FindAll(Events(), e => e.Contains("\"verb\":\"rated\"")).Length);
        Assert.Contains("useful", feedback);
        Assert.Contains("moreExamples", feedback);
        // The option that was not chosen must not be sent.
        Assert.DoesNotContain("tooLong", feedback);
    }

    [Fact]
    public void LikertAnswerOnTheRightGoesStraightToTheReview()
    {
        using var app = new App();
        Start(app, "Rate and review your skills");

        Until(app, "[1] [2] [3] [4] [5]");
        Rate(app, 3, 3);
        Until(app, "[1] [2] [3] [4]\n");
        Rate(app, 3);
        // A 3 on the four-point scale goes straight to the Review step, and the log must show that
        // the Tip node was never entered.
        string next = Until(app, "step: Review");
        Assert.Contains("Review your skills", next);
        Assert.DoesNotContain(app.Log, line => line.Contains("entered node Tip"));
    }

    /// <summary>
    /// Answers the quiz's two questions with the options labelled so, from its start.
    /// </summary>
    static string Answer(App app, string first, string second)
    {
        // Starts from the quiz's own start screen, so the same helper serves both the first
        // attempt and the attempt after Try again.
        Until(app, "[Start the quiz]");
        app.Do("click Start the quiz");
        Until(app, "1 / 2");
        // The counter 1 / 2 and then 2 / 2 confirms which question is on screen before each option
        // is clicked and submitted.
        app.Do("click " + first, "click Submit");
        Until(app, "2 / 2");
        app.Do("click " + second, "click Submit");
        return Until(app, "Your score");
    }

    [Fact]
    public void QuizFetchedForTheChosenCustomisationIsRepeatedUntilPassedThenPostsItsResult()
    {
        using var app = new App();
        Start(app, "A quiz");

        // The quiz list opens on Presenting basics, and > moves on to Interview answers.
        Assert.Contains("Presenting basics", Until(app, "[Choose]"));
        Assert.Contains("Interview answers", app.Do("click >"));
        app.Do("click Choose");
        Assert.Contains("Two questions on answering interview questions.", Until(app, "[Start the quiz]"));
        // Choose sets the customisation ID, which the posted result carries later in the test.
        Assert.Equal("demo-quiz-interviews", ContentTracker.selectedCustomisationID);

        // Reason answers the first question wrongly, so one right out of two gives 50% and offers
        // Try again.
        string failed = Answer(app, "Reason", "One or two minutes");
        Assert.Contains("50%", failed);
        Assert.Contains("[Try again]", failed);
        app.Do("click Try again");
        // Result with the same second answer gets both right, which gives 100%.
        string passed = Answer(app, "Result", "One or two minutes");
        Assert.Contains("100%", passed);
        Assert.Contains("You passed the quiz.", passed);
        app.Do("click Finish");
        string posted = Posted(app, "posted");
        Assert.Contains("demo-quiz-interviews", posted);
        Assert.Contains("q1a", posted);

        // A second start lists the quizzes again.
        app.Page("A quiz");
        app.Do("click Start");
        // The list opens on Presenting basics again, not on the quiz chosen earlier.
        Assert.Contains("Presenting basics", Until(app, "[Choose]"));
    }

    [Fact]
    public void JournalCollectsTriggeredAndGeneratedArticlesOpensFromTheMenuAndSavesWhatWasRead()
    {
        using var app = new App();
        Start(app, "Your journal");

        Until(app, "Two tips are in your journal");
        // Before anything has been read, the menu's Journal button shows 2 unread.
        Assert.Contains("[Journal]\n2\nunread", app.Do("click Menu"));
        app.Do("click Journal");
        string journal = Until(app, "Share the agenda");
        // Reading Share the agenda leaves one of the section's two articles unread, in the section
        // and in the menu alike.
        Assert.Contains("[Meeting tips]\n  1\n  unread", journal);
        Assert.Contains("[Journal]\n1\nunread", app.Do("click Menu"));
        app.Do("click >");
        Until(app, "Keep to time");
        app.Do("click Close");
        // Once Keep to time has been read through > and the journal closed, every article in the
        // first received section is marked read.
        var tips = ScenarioManager.Instance.currentSession.receivedJournalSections[0];
        Assert.Equal("demo-journal/tips", tips.sectionLocalisatonId);
        Assert.All(tips.articles, article => Assert.True(article.read));
        // With everything read, no unread count remains on screen.
        Assert.DoesNotContain("unread", app.Do("wait 1"));

        app.Do("click Continue");
        // Continue adds the notes section, which brings back one unread article.
        Assert.Contains("[Journal]\n1\nunread", Until(app, "Your notes are in the journal"));
        app.Do("click Journal");
        Until(app, "[Your notes]");
        app.Do("click Your notes");
        Until(app, "Notes on the quarterly plan");
        app.Do("click Close");
        var sections = ScenarioManager.Instance.currentSession.receivedJournalSections;
        // The session now holds two sections in the order they were received, tips first and notes
        // second.
        Assert.Equal(2, sections.Count);
        Assert.True(sections[1].articles[0].read);
        app.Do("click Finish");
        Until(app, "step: ContentSelection");
    }
}
