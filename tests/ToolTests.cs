/*
 * Exercises the settings and the developer tools by feeding input lines to an App and checking its
 * screen text, its log, ConfigManager values and files under Application.persistentDataPath. Demo
 * brings an App to content selection, and StartUnit opens a unit from there. Outside starts a
 * local server and maps the host names the code uses to it through MIBEZA_HOSTS, so downloads,
 * speech synthesis and problem reports reach that server. Apps and servers are created in using
 * blocks and disposed when each test ends.
 */
using System;
using System.IO;
using System.Linq;
using CommandTerminal;
using Mibeza;
using Mibeza.Content;
using OutsideServers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The settings and tools as a user meets them: the settings and accessibility menus, keyboard
/// navigation and the screen reader, reporting, state branches, the voice bank's sheets, developer
/// mode with the debug menu and the terminal, the log upload and the feedback tool, the animation
/// editor. The outside servers that the code names are the replacement in stubs/OutsideServers,
/// reached through MIBEZA_HOSTS.
/// </summary>
public class ToolTests
{
    /// <summary>
    /// From the logo to Demo mode's content selection.
    /// </summary>
    static App Demo(App app)
    {
        // Clears selections kept in static state by an earlier test.
        ContentTracker.ResetSelections();
        // Unlike StepTests' Start, this skips neither onboarding nor the avatar; StartUnit sets
        // both when a unit is needed.
        app.Do("click", "click Yes", "click Cancel");
        app.Until("[Menu]");
        return app;
    }

    /// <summary>
    /// As a user who has been through the onboarding and chosen Alex: the card's Start.
    /// </summary>
    static string StartUnit(App app, string card)
    {
        // Both are set just before the card is opened, because Demo leaves them as they were.
        ConfigManager.Set("skipOnboarding", "true");
        UserProfileManager.Instance.userProfile.SetAvatar("Alex");
        app.Page(card);
        // The two-second wait lets the unit's first screen appear before the screen is returned.
        return app.Do("click Start", "wait 2");
    }

    /// <summary>
    /// The outside servers' replacement, with the hosts that the code names pointed at it.
    /// </summary>
    static Backend.BackendHost Outside(string folder)
    {
        // Each host name below is mapped to the returned host's Url.
        var host = OutsideServer.Start(0, OutsideServer.DefaultBankFolder, folder);
        // Builds one name=Url pair per host, joined by semicolons. The variable applies to the
        // whole process.
        Environment.SetEnvironmentVariable("MIBEZA_HOSTS", string.Join(";", new[] { "downloads.example", "texttospeech.googleapis.com", "api.app.shortcut.com" }.Select(h => h + "=" + host.Url)));
        return host;
    }

    [Fact]
    public void SettingsAreEditedCancelledAndAppliedThenKeptWhenTheConfigIsLoadedAgain()
    {
        using var app = Demo(new App());
        string settings = app.Do("click Menu", "click Settings");
        // Every listed view must appear on the settings screen, with Voice recognition starting
        // checked.
        foreach (string view in new[] { "[x] Voice recognition", "[Personal device]", "[Device language]", "[Check for updates]", "[Reactivate licence]", "[Cancel]", "[Apply]" })
            Assert.Contains(view, settings);

        // Device language switches the screen to a list of languages that includes English.
        Assert.Contains("[English]", app.Do("click Device language"));
        // Cancel discards the change, so settings reopen showing Device language.
        Assert.Contains("[Device language]", app.Do("click Cancel", "click Menu", "click Settings"));

        // This time the language is picked and Voice recognition turned off. Apply then closes
        // settings and returns to content selection.
        app.Do("click Device language", "click Voice recognition");
        Assert.Contains("step: ContentSelection", app.Do("click Apply", "wait 1"));
        Assert.DoesNotContain("[Apply]", app.Screen);

        // What a new start reads: the persistent layer loaded from the device, nothing else.
        app.Do("ResetConfig 2", "ResetConfig 1", "LoadConfig");
        // The applied values survive the reload: the language stays en and voice recognition stays
        // off.
        Assert.Equal("en", ConfigManager.Get("languageCode"));
        Assert.False(ConfigManager.GetBool("privacy/voiceRecognition"));
    }

    [Fact]
    public void ReactivatingTheLicenceRestartsAtCodeEntry()
    {
        using var app = Demo(new App());
        app.Do("click Menu", "click Settings");
        string asked = app.Do("click Reactivate licence");
        // The button shows (off) once pressed, and a notice explains the restart.
        Assert.Contains("[Reactivate licence](off)", asked);
        Assert.Contains("the app restarts and asks for an access code", asked);

        // Apply restarts the app at the logo.
        Assert.Contains("step: Logo", app.Do("click Apply", "wait 1"));
        string next = app.Do("click");
        // A Yes prompt may or may not follow the logo, so it is answered only when it shows.
        if (next.Contains("[Yes]"))
            next = app.Do("click Yes");
        Assert.Contains("Enter your access code", next);
    }

    [Fact]
    public void AccessibilityTogglesAreAppliedAndEachKeyMovesOrPressesOnce()
    {
        using var app = Demo(new App());
        // Captions and Magnifier are flipped on the first page. > then moves to the page where
        // head movement analysis starts checked.
        app.Do("click Menu", "click Accessibility", "click Captions", "click Magnifier", "click >");
        Assert.Contains("[x] Head movement analysis", app.Screen);
        string applied = app.Do("click Head movement analysis", "click Apply");
        // After Apply, captions and head movement are off and the magnifier is on at 100%, which +
        // raises to 200%.
        Assert.False(ConfigManager.GetBool("captionsEnabled"));
        Assert.False(ConfigManager.GetBool("mobility/headMovement"));
        Assert.True(ConfigManager.GetBool("magnifier"));
        Assert.Contains("100%", applied);
        Assert.Contains("200%", app.Do("click +"));

        // The screen from before any key press is kept, to pick a card that paging should move out
        // of view.
        string first = app.Screen;
        // Presses next at most 10 times, until the > button holds focus.
        for (int i = 0; i < 10 && !app.Screen.Contains("[>]\n  (focused)"); i++)
            app.Do("key next");
        Assert.Contains("[>]\n  (focused)", app.Screen);
        // The card is the first line indented by six spaces that shows a button other than Start.
        string card = first.Split("\n").First(l => l.StartsWith("      [") && l != "      [Start]");
        // Submitting on > pages the cards, so the kept card is gone and a < button appears.
        string next = app.Do("key submit");
        Assert.DoesNotContain(card, next);
        Assert.Contains("[<]", next);
        // Cancel does not page back: after it and two nexts, < is still shown. A final cancel
        // leaves nothing focused.
        Assert.Contains("[<]", app.Do("key cancel", "key next", "key next"));
        Assert.DoesNotContain("(focused)", app.Do("key cancel"));

        // Follows the event system's selected object until it is Start. Submitting there loads the
        // unit, which shows as a log line.
        for (int i = 0; i < 10 && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject?.name != "Start"; i++)
            app.Do("key next");
        app.Do("key submit");
        Assert.Contains(app.Log, line => line.Contains("Loading scenario: "));
    }

    [Fact]
    public void ScreenReaderSpeaksTheBanksClipsAndSynthesisesWhatTheBankLacks()
    {
        using var app = Demo(new App());
        using var outside = Outside(Path.Combine(Application.persistentDataPath, "tracker"));
        // The screen reader toggle sits on the third accessibility page, reached by two > clicks.
        app.Do("click Menu", "click Accessibility", "click >", "click >", "click Screen reader", "click Apply");
        string bank = Path.Combine(Application.persistentDataPath, "ScreenReader", "MibezaApp");
        // espeak-ng renders the bank's texts for the download, which takes longer on a busy machine.
        for (int i = 0; i < 30 && !File.Exists(bank + ".zip"); i++)
            app.Do("wait 1");
        // The bank's zip must exist within 30 one-second waits.
        Assert.True(File.Exists(bank + ".zip"));
        // The AudioSource holds the last clip spoken, and clips are compared by sample count.
        var reader = UnityEngine.Object.FindObjectOfType<ScreenReaderManager>().GetComponent<AudioSource>();

        app.Do("click Menu", "click Settings", "wait 1");
        // Opening settings plays the bank's popup-appeared clip.
        Assert.Equal(Samples(Path.Combine(bank, "en", "announcements-popup-appeared.wav")), reader.clip.samples);
        app.Do("click Cancel", "wait 1");

        for (int i = 0; i < 10 && !app.Screen.Contains("[Back]\n  (focused)"); i++)
            app.Do("key next");
        // readtext on the focused Back button plays BACK.wav from the bank.
        app.Do("key readtext", "wait 1");
        Assert.Equal(Samples(Path.Combine(bank, "en", "BACK.wav")), reader.clip.samples);

        string generated = Path.Combine(Application.persistentDataPath, "ScreenReader", "runtimeGenerated.wav");
        // No generated file exists yet, so one appearing after the next reading shows that
        // synthesis took place.
        Assert.False(File.Exists(generated));
        // The control focused next has text the bank lacks, so it is synthesised into
        // runtimeGenerated.wav and played.
        app.Do("key cancel", "key next", "key readtext", "wait 2");
        Assert.True(File.Exists(generated));
        Assert.Equal(Samples(generated), reader.clip.samples);
    }

    static int Samples(string wav)
    {
        // Treats the file as a 44-byte header followed by 2-byte samples. For example, 88244 bytes
        // gives (88244 - 44) / 2 = 44100 samples.
        return (int)(new FileInfo(wav).Length - 44) / 2;
    }

    [Fact]
    public void StateBranchesTakeTheirExitsAndEventsReachTheBackendInBatches()
    {
        using var app = Demo(new App());
        StartUnit(app, "Branching on state");
        // The first play shows the attempts counter.
        Assert.Contains("Attempts left", app.Until("[Continue]"));
        // Answering Confident takes the exit for confident and not nervous.
        Assert.Contains("You are confident and not nervous", app.Do("click Continue", "click Confident", "wait 1"));
        app.Do("click Continue");
        // The unit then goes on to the STAR answers part.
        Assert.Contains("This interview asks for answers in the STAR structure", app.Until("STAR answers"));

        // The second play counts a second attempt, and another answer takes the other exit.
        app.Do("click Continue");
        // On the second play the attempts are used up, and answering Nervous takes the other exit.
        StartUnit(app, "Branching on state");
        Assert.Contains("You have used your two attempts", app.Until("[Continue]"));
        Assert.Contains("Take a moment to prepare", app.Do("click Continue", "click Nervous", "wait 1"));
        // The reporting queue's processing shows up in the log.
        Assert.Contains(app.Log, l => l.Contains("FENRATRAReporting: ProcessQueue"));

        string events = Path.Combine(Application.persistentDataPath, "backend", "events.jsonl");
        // Events arrive in batches, so the readiness event can land after the attempts event; this
        // waits at most 10 seconds for it.
        for (int i = 0; i < 10 && !File.ReadAllText(events).Contains("demo-state/readiness"); i++)
            app.Do("wait 1");
        Assert.Contains("demo-state/attempts", File.ReadAllText(events));
        Assert.Contains("demo-state/readiness", File.ReadAllText(events));
    }

    [Fact]
    public void NewerVoiceBankSheetsAreReadThroughTheCsvUtility()
    {
        using var app = new App();
        // Asks remote config for version 2 of the bank. The finally block clears the variable even
        // if loading throws, so later tests are unaffected.
        Environment.SetEnvironmentVariable("MIBEZA_REMOTE_CONFIG", "voiceProfileBankVersion=2");
        try
        {
            var load = TTSService.Initialise(TTSProvider.Azure);
            // Runs the engine loop until the load task completes, with 600 as RunUntil's limit.
            EngineLoop.RunUntil(() => load.IsCompleted, 600);
        }
        finally
        {
            Environment.SetEnvironmentVariable("MIBEZA_REMOTE_CONFIG", null);
        }
        var bank = TTSService.voiceBank;
        // The version is read from the sheet, and the first two voices come in sheet order.
        Assert.Equal("2", bank.schema.version);
        Assert.Equal(new[] { "en-GB-RyanNeural", "en-GB-SoniaNeural" }, bank.voices.Select(v => v.voiceKey).Take(2));
        Assert.Equal(new[] { "en" }, bank.voices[0].providers[0].languages);
    }

    [Fact]
    public void SixQuickClicksOnTheSettingsTitleOpenTheDebugMenuAndItsOverlays()
    {
        using var app = Demo(new App());
        // Six quick clicks on the title turn developer mode on.
        app.Do("click Menu", "click Settings", "click Settings title x6");
        Assert.True(ConfigManager.GetBool("developerMode"));

        // The debug menu lists its three overlays unchecked, next to its actions.
        string debug = app.Do("click Cancel", "click MenuButton", "click Debug");
        foreach (string view in new[] { "[ ] Info overlay", "[ ] Shortcut overlay", "[ ] Terminal", "[Unlock all units]", "[Upload steps log]", "[Close]" })
            Assert.Contains(view, debug);
        Assert.Contains("Current Node: ContentSelection", app.Do("click Info overlay"));
        // Terminal opens the terminal window, and Unlock all units sets unlockUnits.
        app.Do("click Terminal", "click Unlock all units");
        Assert.False(UnityEngine.Object.FindObjectOfType<Terminal>().IsClosed);
        Assert.True(ConfigManager.GetBool("unlockUnits"));

        // Closed by opening another panel, then opened again: one click still flips its overlay once.
        app.Do("click MenuButton", "click Settings", "click Cancel", "click MenuButton", "click Debug");
        // After the menu has been closed and reopened, a single click still turns the shortcut
        // overlay on, showing its Skip button.
        Assert.Contains("[Skip]", app.Do("click Shortcut overlay"));
        // Close hides the debug menu.
        Assert.DoesNotContain("[Unlock all units]", app.Do("click Close", "wait 1"));
    }

    [Fact]
    public void TerminalCommandsRunByTheirHelpNamesAndRefuseUnknownOnesAndWrongCounts()
    {
        using var app = Demo(new App());
        // help logs each command as "Name: ..." at the start of a line.
        app.Do("help");
        foreach (string command in new[] { "GetConfig", "SetConfig", "SaveConfig", "ResetConfig", "LoadConfig", "Restart", "ResetAll", "ListModuleProgress", "ResetInduction", "HIDEUI", "SHOWUI", "ENABLEALLCONTENT" })
            Assert.Contains(app.Log, l => l.StartsWith(command + ": "));

        // GetConfig logs the value just set by SetConfig.
        app.Do("SetConfig voice calm", "GetConfig voice");
        Assert.Contains("Get voice = calm", app.Log);
        app.Do("HIDEUI");
        // HIDEUI scales the step sequencer to zero, and SHOWUI scales it back to one.
        Assert.Equal(Vector3.zero, StepSequencer.Instance.transform.localScale);
        app.Do("SHOWUI");
        Assert.Equal(Vector3.one, StepSequencer.Instance.transform.localScale);

        // A prefixed name, a missing value and a missing key each fail with the terminal's message
        // and leave voice as calm.
        foreach (string line in new[] { "CommandSetConfig voice loud", "SetConfig voice", "GetConfig" })
        {
            Assert.Contains("terminal: the command '" + line + "' failed", app.Do(line));
            Assert.Equal("calm", ConfigManager.Get("voice"));
        }
    }

    [Fact]
    public void LogUploadAndFeedbackReportReachTheirServers()
    {
        using var app = Demo(new App());
        string tracker = Path.Combine(Application.persistentDataPath, "tracker");
        using var outside = Outside(tracker);
        // Developer mode is set through the terminal so that the debug menu can be opened.
        app.Do("SetConfig developerMode true", "click MenuButton", "click Debug");
        Assert.Contains("Upload complete", app.Do("click Upload steps log", "wait 1"));
        // Exactly one log file must reach the backend's logs folder.
        Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "backend", "logs")));

        // After the restart, Demo reaches content selection again, where Report a problem is
        // (off).
        app.Do("click Close", "Restart", "wait 1");
        Demo(app);
        Assert.Contains("[Report a problem](off)", app.Screen);
        StartUnit(app, "Branching on state");
        // Inside a unit, the report text is typed in and then submitted.
        app.Do("click Report a problem", "type The popup hides the avatar");
        Assert.Contains("Submission Sent", app.Do("click Submit"));
        // Single fails unless exactly one story was written, and that story must hold the typed
        // text.
        string story = File.ReadAllText(Directory.GetFiles(Path.Combine(tracker, "stories")).Single());
        Assert.Contains("The popup hides the avatar", story);
        // The report attaches two files, one of which ends in .png.
        Assert.Equal(2, Directory.GetFiles(Path.Combine(tracker, "files")).Length);
        Assert.Contains(Directory.GetFiles(Path.Combine(tracker, "files")), f => f.EndsWith(".png"));
    }

    [Fact]
    public void AnimationEditorShowsThePlayingPartAndAppliesAnEdit()
    {
        using var app = Demo(new App());
        app.Do("SetConfig developerMode true");
        StartUnit(app, "A scripted scene");
        app.Do("click MenuButton", "click Debug");
        // Polls every half second, at most 40 times (20 seconds), until a part is playing.
        for (int i = 0; i < 40 && Mibeza.Animation.AnimationManager.Instance.currentPart == null; i++)
            app.Do("wait 0.5");
        var part = Mibeza.Animation.AnimationManager.Instance.currentPart;
        string editor = app.Do("click Animation editor");
        // The editor shows the playing part's id and 1/1, for its single animation event.
        Assert.Contains(part.id, editor);
        Assert.Contains("1/1", editor);

        // Add event shows 2/2 and grows the part's own animations list to 2.
        Assert.Contains("2/2", app.Do("click Add event"));
        Assert.Equal(2, part.animations.Count);
        // The toggle sets attractAvatarsAttention on the new event at index 1.
        app.Do("click Attract the avatars' attention");
        Assert.True(part.animations[1].attractAvatarsAttention);
        // Exit editor returns to the debug menu, which offers the editor again and no longer shows
        // Add event.
        Assert.Contains("[Animation editor]", app.Do("click Exit editor"));
        Assert.DoesNotContain("[Add event]", app.Screen);
    }
}
