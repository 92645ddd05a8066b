/*
 * Drives the Demo program end to end as a user would. Each test builds a fresh App through Demo,
 * which clears static state left by earlier tests, clicks through to content selection and can
 * page to one card. Start launches a unit and waits until the launch screens are gone. Tests then
 * send click, key and wait lines and assert on the screen text, the App's log and singleton state
 * such as UserProfileManager.Instance and ScenarioManager.Instance.
 */
using System;
using System.IO;
using System.Linq;
using Mibeza;
using Mibeza.Avatars;
using Mibeza.Content;
using Xunit;

/// <summary>
/// Content and modules as a new user meets them in Demo mode: the cards of content selection and
/// its other panels, a download, the avatar, a unit's customisations and slides, launching,
/// leaving and resuming a unit at its checkpoints, pausing, skipping, quitting and completing.
/// </summary>
public class ContentTests
{
    /// <summary>
    /// From the logo to Demo mode's content selection, then paged to the card with that title.
    /// </summary>
    static App Demo(string card = null)
    {
        // Each App resets the engine loop and config and starts its own backend and data folder,
        // so nothing on disk is shared between tests.
        var app = new App();
        // Content selections are static and would otherwise carry over from the previous test.
        ContentTracker.ResetSelections();
        // The onboarding unit is passed over; each launch marks it done (see Start).
        ApplicationLauncher.Instance.skipOnboarding = true;
        // An error popup of an earlier test may have left the program hard paused.
        AppSettings.HardPaused = false;
        // These lines go from the logo to Demo mode's content selection. The final wait lets that
        // screen settle before any paging.
        app.Do("click", "click Yes", "click Cancel", "wait 1");
        if (card != null)
            app.Page(card);
        return app;
    }

    /// <summary>
    /// Card title of the demo-stages unit, whose progress the tests read under that ID.
    /// </summary>
    static string Stages = "A talk in two parts";

    /// <summary>
    /// Starts the card's unit: its graph (after the onboarding unit on a first launch) follows
    /// half a second of real time after the launch.
    /// </summary>
    static string Start(App app, string button = "Start")
    {
        app.Do("click " + button);
        // Waits up to 30 seconds, one second at a time, while any launch marker is still shown.
        // The trailing newline makes the match the whole ContentSelection step name, not the start
        // of a longer one.
        for (int i = 0; i < 30 && (app.Screen.Contains("LaunchModule") || app.Screen.Contains("graph: onboarding") || app.Screen.Contains("step: ContentSelection\n")); i++)
            app.Do("wait 1");
        // Set after the first launch so that later launches in the same test go to the avatar
        // choice and checkpoints instead of onboarding.
        UserProfileManager.Instance.userProfile.completedOnboarding = true;
        return app.Do("wait 1");
    }

    [Fact]
    public void CardsListTheDemoUnitsAndBackGoesToTheCategories()
    {
        using var app = Demo();
        string card = app.Page(Stages);
        Assert.Contains("Warm up, then give your talk", card);
        Assert.Contains("10 min", card);
        Assert.Contains("Not started", card);
        // Both page-turn buttons are expected on the card's page.
        Assert.Contains("[<] [>]", card);

        string categories = app.Do("click Back");
        Assert.Contains("What would you like to do?", categories);
        Assert.Contains("[Pathways]", categories);
        Assert.Contains("1 pathway", categories);
        string courses = app.Do("click Pathways");
        Assert.Contains("[Talking with customers]", courses);
        string units = app.Do("click Talking with customers");
        Assert.Contains("Customer complaint", units);
        Assert.Contains("Interview answers", units);
        // Eight units a page: the course's two are on one, with no page to turn to.
        Assert.DoesNotContain("[>]", units);
        Assert.Contains("[Talking with customers]", app.Do("click Back"));
        Assert.Contains("What would you like to do?", app.Do("click Back"));
    }

    [Fact]
    public void ContentOfTheUsersLicenceIsListedBySeries()
    {
        using var app = Demo();
        // What a granted licence leaves: the units the user may play.
        UserProfileManager.Instance.userProfile.userSessionConfig.SetAvailableContent("demo-stages,demo-avatar");
        string categories = app.Do("click Back");
        Assert.Contains("2 units", categories);
        string series = app.Do("click Series");
        Assert.Contains("[Demo modules]", series);
        // The leading space matches a count label that ends in " modules".
        Assert.Contains(" modules", series);
        Assert.Contains("Demo modules", app.Do("click Demo modules"));
        app.Page(Stages);
        Assert.Contains("[Demo modules]", app.Do("click Back"));
    }

    [Fact]
    public void UnitNotOnTheDeviceIsDownloadedThenPlayed()
    {
        // This card's unit, demo-download, is not on the device yet, so the card offers Download.
        using var app = Demo("Extra practice pack");
        Assert.Contains("Download", app.Screen);
        // The first Start only downloads: the program stays on content selection and the button
        // becomes Play.
        string downloaded = app.Do("click Start");
        Assert.Contains(app.Log, line => line.Contains("Download complete of scenario: demo-download"));
        Assert.Contains("step: ContentSelection", downloaded);
        Assert.Contains("Play", downloaded);
        // The download is expected in the AddressablesCache folder, under the name
        // DemoContent.Guid gives for the unit.
        Assert.True(File.Exists(Path.Combine(UnityEngine.Application.persistentDataPath, "AddressablesCache", Mibeza.Startup.DemoContent.Guid("demo-download"))));

        // Launching it now plays the downloaded unit.
        Assert.Contains("This module was downloaded to your device.", Start(app));
    }

    [Fact]
    public void CheckForUpdatesAsksAndRestarts()
    {
        using var app = Demo();
        app.Do("click Menu", "click Settings");
        Assert.Contains("[Yes]", app.Do("click Check for updates"));
        // No dismisses the prompt without checking.
        Assert.DoesNotContain("Checking for updates", app.Do("click No"));
        app.Do("click Check for updates");
        // Yes restarts the program, which brings back the Logo step.
        Assert.Contains("step: Logo", app.Do("click Yes"));
    }

    [Fact]
    public void AvatarIsChosenAfterOnboardingAndSavedInTheProfile()
    {
        using var app = Demo("Welcome to Mibeza");
        Start(app);
        Assert.True(UserProfileManager.Instance.userProfile.HasCompletedOnboarding());

        // Continue leaves the onboarding unit's end. The next unit launched must then ask for an
        // avatar.
        app.Do("click Continue");
        app.Page(Stages);
        string avatars = app.Do("click Start");
        Assert.Contains("Choose your avatar", avatars);
        Assert.Contains("[Alex]", avatars);
        Assert.Contains("[Sam]", avatars);
        app.Do("click Sam");
        // Select confirms Sam and launches the unit, which opens at its Breathe step.
        Start(app, "Select");
        Assert.Equal("Sam", UserProfileManager.Instance.userProfile.currentAvatar);
        Assert.NotNull(AvatarManager.Instance.GetUserAvatar());
        Assert.Contains("step: Breathe", app.Screen);
    }

    [Fact]
    public void ChosenCustomisationIsLoadedAndMapped()
    {
        using var app = Demo("Choose your scenario");
        Start(app);
        // The customisations are fetched from the backend, so the test waits for the list. Only
        // the café scenario is on the first page, and > turns to the meeting.
        string choice = app.Until("Choose a scenario");
        Assert.Contains("Catching up in a café", choice);
        Assert.DoesNotContain("A meeting at work", choice);
        Assert.Contains("A meeting at work", app.Do("click >"));

        app.Do("click Choose");
        app.Until("You meet your manager Alex at the meeting room.");
        // Choosing a customisation maps its values into session state: "place" becomes the text
        // used in the first line.
        Assert.Equal("the meeting room", ScenarioManager.Instance.currentSession.GetState("place"));
    }

    [Fact]
    public void FailedCustomisationFetchShowsItsError()
    {
        using var app = Demo("Choose your scenario");
        // Nothing listens on port 1, so the customisation fetch fails.
        ConfigManager.Set("LMS/endpoint", "http://localhost:1");
        Start(app);
        string failed = app.Until("Scenarios not available");
        Assert.Contains("[OK]", failed);
        app.Do("click OK");
        app.Until("[Refresh]");
        // Fetch log lines are counted before Refresh, so the next assertion proves that one
        // Refresh makes one more request.
        int fetches = app.Log.Count(line => line.Contains("URL call") && line.Contains("customisations?content="));
        app.Do("click Refresh");
        app.Until("Scenarios not available");
        Assert.Equal(fetches + 1, app.Log.Count(line => line.Contains("URL call") && line.Contains("customisations?content=")));

        // The server is back: Refresh lists the scenarios.
        ConfigManager.Set("LMS/endpoint", app.Backend.Url);
        // OK closes the error popup before Refresh retries against the restored endpoint.
        app.Do("click OK", "click Refresh");
        app.Until("[Choose]");
    }

    [Fact]
    public void LeavingKeepsProgressAndTheCheckpointMenuResumesAtTheTalk()
    {
        using var app = Demo(Stages);
        Start(app);
        // Two Continues move from the warm-up to the talk step.
        app.Do("click Continue", "click Continue");
        Assert.Contains("step: Talk", app.Screen);
        Assert.Contains("Leave this module?", app.Do("click Menu", "click Leave module"));
        app.Do("click Leave", "wait 1");
        // Leaving at the talk keeps the unit at 50: half of its two checkpoints, Warm-up and Your
        // talk.
        Assert.Equal(50f, UserProfileManager.Instance.userProfile.ModuleProgression.Get("demo-stages"));
        Assert.Contains("In progress", app.Page(Stages));

        string menu = app.Do("click Start");
        Assert.Contains("[Warm-up]", menu);
        Assert.Contains("[Your talk]\n", menu);
        Assert.Contains("Choose your avatar", app.Do("click Your talk"));
        Assert.Contains("Give your two-minute talk now", Start(app, "Select"));
        // Launching at a checkpoint counts as one resume of the session.
        Assert.Equal(1, ScenarioManager.Instance.currentSession.resumes);
    }

    [Fact]
    public void CheckpointMenuInTheUnitJumpsBackIntoTheWarmUp()
    {
        using var app = Demo(Stages);
        // Log lines from here on are the only ones checked for exceptions.
        int begun = app.Log.Count;
        // With an avatar chosen, seated in the user's seat.
        UserProfileManager.Instance.userProfile.completedOnboarding = true;
        // Start opens the avatar choice. Sam is picked before Start confirms with Select.
        app.Do("click Start", "click Sam");
        Start(app, "Select");
        app.Do("click Continue", "click Continue");
        app.Until("step: Talk");
        string menu = app.Do("click Menu", "click Checkpoints");
        Assert.Contains("[Warm-up]", menu);
        Assert.Contains("[Your talk]", menu);
        Assert.Contains("Take three slow breaths", app.Do("click Warm-up"));
        Assert.Contains("graph: demo-stages/warmup", app.Screen);
        Assert.False(AppSettings.SoftPaused);
        // Only this test's log lines are checked, so an exception logged by an earlier App doesn't
        // count.
        Assert.DoesNotContain(app.Log.GetRange(begun, app.Log.Count - begun), line => line.Contains("Exception"));
        // The checkpoints passed again add nothing to the progress.
        app.Do("click Continue", "click Continue");
        app.Until("step: Talk");
        // Progress stays at 50, because checkpoints that were already passed add nothing.
        Assert.Equal(50f, UserProfileManager.Instance.userProfile.ModuleProgression.Get("demo-stages"));
    }

    [Fact]
    public void SecondLaunchPlaysTheUnitFromItsEntry()
    {
        using var app = Demo(Stages);
        Start(app);
        // Four Continues play the unit to its end, and the wait returns to content selection.
        app.Do("click Continue", "click Continue", "click Continue", "click Continue", "wait 1");
        app.Page(Stages);
        string menu = app.Do("click Start");
        Assert.Contains("[Warm-up]", menu);
        // A finished unit still offers its checkpoint menu. Picking Warm-up goes through the
        // avatar choice and starts from the entry.
        Assert.Contains("Choose your avatar", app.Do("click Warm-up"));
        Assert.Contains("Take three slow breaths", Start(app, "Select"));
    }

    [Fact]
    public void SlidesAreChosenFromTheUnitsDecksAndTheUsersDocumentsAndShownWhileRecording()
    {
        using var app = Demo("Present with slides");
        Start(app);
        // The slide browser lists a user document (sample-slides), the unit's own deck (Product
        // pitch) and a No slides option.
        string browser = app.Until("[sample-slides]");
        Assert.Contains("[Product pitch]", browser);
        Assert.Contains("[No slides]", browser);
        Assert.Contains("Present with these slides?", app.Do("click Product pitch"));
        app.Do("click Continue");
        app.Until("[Start recording]");
        // Product pitch is stored in session state as "pitch".
        Assert.Equal("pitch", ScenarioManager.Instance.currentSession.GetState("userSlidesSelection"));
        app.Do("click Start recording", "wait 2");
        // After two seconds of recording, one slide is showing.
        Assert.Equal(1, Mibeza.SlidesManager.Instance.SlideCount);
        app.Do("click Stop recording");
        app.Until("Your slides: pitch");
    }

    [Fact]
    public void PauseSkipLeaveAndQuit()
    {
        using var app = Demo(Stages);
        Start(app);
        Assert.Contains("Paused", app.Do("click Pause"));
        // Pausing freezes time by setting the time scale to 0.
        Assert.Equal(0f, UnityEngine.Time.timeScale);
        Assert.DoesNotContain("Paused", app.Do("click Resume", "wait 1"));
        // The pause key toggles the same pause as the Pause and Resume buttons.
        Assert.Contains("Paused", app.Do("key pause"));
        Assert.DoesNotContain("Paused", app.Do("key pause", "wait 1"));
        // Resuming sets the time scale back to 1.
        Assert.Equal(1f, UnityEngine.Time.timeScale);

        // Skip moves from the warm-up straight to the talk step.
        Assert.Contains("step: Talk", app.Do("click Menu", "click Skip"));
        app.Do("click Menu", "click Leave module", "click Leave", "wait 1");
        Assert.Contains("step: ContentSelection", app.Screen);

        Assert.Contains("Quit Mibeza?", app.Do("click Menu", "click Quit"));
        // Confirming Quit puts the quit message on the screen.
        Assert.Contains("the application quit", app.Do("click Quit"));
    }

    [Fact]
    public void CompletedUnitShowsItsSummaryAndIsMarkedComplete()
    {
        using var app = Demo(Stages);
        Start(app);
        // From the unit's start, three Continues reach the summary, which shows its praise and a
        // tip.
        string summary = app.Do("click Continue", "click Continue", "click Continue");
        Assert.Contains("Well done!", summary);
        Assert.Contains("Keep a steady pace", summary);
        app.Do("click Continue", "wait 1");
        Assert.Contains("step: ContentSelection", app.Screen);
        // The fourth Continue ends the unit, which then counts as complete. Its card shows
        // Complete and offers Restart.
        Assert.True(UserProfileManager.Instance.userProfile.ModuleProgression.HasCompleted("demo-stages"));
        string card = app.Page(Stages);
        Assert.Contains("Complete", card);
        Assert.Contains("[Restart]", card);
    }
}
