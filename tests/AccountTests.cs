/*
 * xUnit tests drive the running app through an App object with scripted lines such as "click",
 * "type", "say" and "wait N". Each test asserts on the screen text that comes back and on
 * singleton state such as the licence, the user profile and the settings. Most tests first pass
 * the same opening clicks ("click", "click Yes", often then "click Cancel") before they reach the
 * case under test. Some tests point the licensing endpoint at a LocalServer whose handler returns
 * a chosen status and body. Others set environment variables, config values or persisted settings
 * before the step that reads them.
 */
using System;
using Mibeza;
using Mibeza.Content;
using Mibeza.Utility;
using TMPro;
using Xunit;

/// <summary>
/// The launch path and the account as a user meets them: pre-flight, the refused code and device,
/// the class pre-join, PIN and guest sign-in from the menu, the profile, sign-out and the
/// log-outs that the program makes by itself.
/// </summary>
public class AccountTests
{
    [Fact]
    public void PreFlightShowsVersionThenWarnsWhenOffline()
    {
        // Set before the App is built and cleared in finally, because the environment is
        // process-wide and would otherwise leave later tests offline.
        Environment.SetEnvironmentVariable("MIBEZA_OFFLINE", "1");
        try
        {
            using var app = new App();
            // Before any click the screen already carries the build line, checked against
            // BuildInfo rather than fixed text so that it holds for any build.
            Assert.Contains("B" + BuildInfo.BUNDLE_VERSION + " DP " + BuildInfo.BUILD_TIME, app.Screen);

            string offline = app.Do("click");
            Assert.Contains("step: InternetCheck", offline);
            Assert.Contains("No internet connection", offline);
            // Retry while still offline stays on the same warning, and only Continue moves on, to
            // the licence agreement.
            Assert.Contains("No internet connection", app.Do("click Retry"));
            Assert.Contains("End User Licence Agreement", app.Do("click Continue"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("MIBEZA_OFFLINE", null);
        }
    }

    [Fact]
    public void FirstModuleRunsTheOnboardingThenTheModuleAndResetInductionBringsItBack()
    {
        using var app = new App(1f);
        // Selections are cleared first, because the test depends on this being the first module
        // started.
        ContentTracker.ResetSelections();
        app.Do("click", "click Yes", "click Cancel");

        string check = app.Do("click Start");
        Assert.Contains("step: CheckVoiceTutorial", check);
        Assert.Contains("Check your microphone", check);
        // The spoken line followed by a five-second wait lets the microphone check hear speech and
        // move on to the voice tutorial.
        string voice = app.Do("say my name is kim", "wait 5");
        Assert.Contains("step: VoiceTutorial", voice);
        Assert.Contains("Try your voice", voice);
        Assert.Contains("step: OpenJournalTutorial", app.Do("say yes i am ready", "wait 5"));
        app.Do("click Menu");
        Assert.Contains("No articles yet.", app.Do("click Journal"));
        app.Do("click Close");
        // Then the chosen module: the welcome.
        Assert.Contains("Welcome to Mibeza", app.Until("step: Welcome"));
        Assert.True(UserProfileManager.Instance.userProfile.completedOnboarding);
        app.Do("click Continue");
        app.Until("[Start]");

        // ResetInduction clears completedOnboarding, so the next Start runs the microphone check
        // again instead of the module.
        app.Do("ResetInduction");
        Assert.False(UserProfileManager.Instance.userProfile.completedOnboarding);
        Assert.Contains("step: CheckVoiceTutorial", app.Do("click Start"));
    }

    [Fact]
    public void SilentMicrophoneCheckFailsThenGoesOnWithContinue()
    {
        using var app = new App();
        ContentTracker.ResetSelections();
        app.Do("click", "click Yes", "click Cancel", "click Start");

        // With nothing said, a prompt appears by 12 seconds and the check has failed by 45 seconds
        // in all (12 + 33). After that, Continue skips on to the voice tutorial.
        Assert.Contains("I can't hear you yet.", app.Do("wait 12"));
        string failed = app.Do("wait 33");
        Assert.Contains("step: CheckVoiceTutorial", failed);
        Assert.Contains("[Continue]", failed);
        Assert.Contains("step: VoiceTutorial", app.Do("click Continue"));
    }

    [Fact]
    public void EachRefusedCodeShowsItsErrorAndAsksAgain()
    {
        // The server's handler captures status and reply, so changing them inside the loop changes
        // what the next request gets without a new server.
        int status = 0;
        string reply = "";
        using var server = new LocalServer(request => (status, reply));
        using var app = new App();
        app.Do("click", "click Yes");
        // The endpoint is set after the first two clicks and before any code is validated, so
        // every Validate below reaches the local server.
        ConfigManager.Set("Licensing/endpoint", server.Url);

        // Each case pairs a reply with the header it must bring. 403 and 500 are told apart by
        // status, and the 200 whose type is webStream is refused by its body.
        foreach (var (code, body, header) in new[]
        {
            (403, "{}", "Licence refused"),
            (500, "{}", "Connection problem"),
            (200, "{\"type\":\"webStream\"}", "Code not accepted"),
        })
        {
            status = code;
            reply = body;
            string refused = app.Do("type E123", "click Validate");
            Assert.Contains(header, refused);
            Assert.Contains("[Continue]", refused);
            Assert.Contains("Enter your access code", app.Do("click Continue"));
        }
        // None of the three refused replies registers the device.
        Assert.True(LicenseManager.Instance.DeviceRequiresRegistration);
    }

    [Fact]
    public void StoredDeviceIsRefusedThenResetToCodeEntry()
    {
        using var app = new App();
        // A token saved before the first click makes the launch try the stored device, and this
        // test expects that device to be refused.
        AppSettings.Persistent.deviceSessionToken = "device-1";
        AppSettings.Save();

        app.Do("click");
        Assert.Contains("Licence refused", app.Do("click Yes"));
        // After Continue the app goes back to the logo with the device flagged again, so the next
        // pass asks for a code instead of reusing the token.
        Assert.Contains("step: Logo", app.Do("click Continue"));
        Assert.True(LicenseManager.Instance.DeviceRequiresRegistration);
        app.Do("click");
        Assert.Contains("Enter your access code", app.Do("click Yes"));
    }

    [Fact]
    public void RefusedProvisioningOffersResetAndAsksForACodeAgain()
    {
        // Every request gets 403 with an error body, whose text shows as the No sessions left
        // message.
        using var server = new LocalServer(request => (403, "{\"error\":\"no sessions left\"}"));
        using var app = new App();
        ConfigManager.Set("Licensing/endpoint", server.Url);
        AppSettings.Persistent.deviceSessionToken = "device-1";
        AppSettings.Save();
        app.Do("click");

        string refused = app.Do("click Yes");
        Assert.Contains("No sessions left", refused);
        Assert.Contains("[Reset]", refused);
        Assert.Contains("Enter your access code", app.Do("click Continue"));

        // Cancel from code entry returns to the same refusal. Reset then restarts at the logo with
        // the device needing registration.
        Assert.Contains("No sessions left", app.Do("click Cancel"));
        Assert.Contains("step: Logo", app.Do("click Reset"));
        Assert.True(LicenseManager.Instance.DeviceRequiresRegistration);
    }

    [Fact]
    public void ClassLookUpIsRefusedAndThePreJoinDialogsAreInTheScene()
    {
        using var app = new App();
        app.Do("click", "click Yes", "click Cancel");

        // The class ID is set and pre-join marked incomplete so that HandlePreJoinClass runs a
        // fresh look-up. Its task is discarded, and the one-second wait lets it finish.
        LicenseManager.classSettings = new ClassSettings { classID = "class-1" };
        LicenseManager.Instance.classPreJoinComplete = false;
        _ = ClassAPICallHandler.HandlePreJoinClass();
        app.Do("wait 1");
        Assert.True(LicenseManager.Instance.classPreJoinComplete);
        // A refused look-up still completes pre-join and leaves the status at Unknown.
        Assert.Equal(LicenseManager.ErrorCodes.Unknown, LicenseManager.Instance.Status);

        int chosen = -1;
        // The callback stores the picked index, so 0 means the first option, Kim.
        var picker = CommonUIManager.Instance.Show(CommonUIManager.UIType.Selection, new CommonUIManager.PopupOptions("", "Pick your name", "Submit", "Enter my name"), new[] { "Kim", "Alex" }, option => chosen = option);
        // Submit stays off until a name is ticked.
        Assert.Contains("[Submit](off)", app.Do("wait 1"));
        Assert.Contains("[x] Kim", app.Do("click Kim"));
        app.Do("click Submit");
        Assert.Equal(0, chosen);
        Assert.Equal(0, picker.GetSelected());

        var entry = CommonUIManager.Instance.Show(CommonUIManager.UIType.UserInput, new CommonUIManager.PopupOptions("", "Enter your name", "Submit", "Cancel"), new[] { "Name", "Email" }, new[] { TMP_InputField.CharacterValidation.Name, TMP_InputField.CharacterValidation.EmailAddress }, option => chosen = option);
        app.Do("wait 1", "click Name", "type Kim", "click Email");
        // An email without a dot after the at sign keeps Submit off and shows the message, so
        // "kim@school" fails and adding ".org" passes.
        string invalid = app.Do("type kim@school");
        Assert.Contains("[Submit](off)", invalid);
        Assert.Contains("Please enter a valid email address.", invalid);
        // The newline straight after [Submit] shows that no (off) mark follows it.
        Assert.Contains("[Submit]\n", app.Do("type .org"));
        // chosen goes back to -1 so that the 0 below proves this Submit called back, not the
        // earlier picker.
        chosen = -1;
        app.Do("click Submit");
        Assert.Equal(0, chosen);
        Assert.Equal(new[] { "Kim", "kim@school.org" }, entry.GetInputFieldValue());
    }

    [Fact]
    public void PinFromTheMenuIsRefusedWithBackAndCancelCloses()
    {
        using var app = new App();
        app.Do("click", "click Yes", "click Cancel");

        app.Until("[Menu]");
        app.Do("click Menu");
        Assert.Contains("[Cancel]", app.Do("click Sign in"));
        string refused = app.Do("type E123", "click Validate");
        Assert.Contains("Licence refused", refused);
        Assert.Contains("[Back]", refused);
        // Back returns to code entry with Validate. Cancel then closes the dialog altogether
        // rather than reopening code entry.
        Assert.Contains("[Validate]", app.Do("click Back"));
        Assert.DoesNotContain("Enter your access code", app.Do("click Cancel"));
    }

    [Fact]
    public void GuestSignInWhereAllowedIsRefusedTheSameWay()
    {
        using var app = new App();
        app.Do("click", "click Yes", "click Cancel");
        // Local operation mode is cleared and guests are allowed before the menu is opened, so the
        // sign-in dialog offers Continue as guest.
        AppSettings.ClearLocalOperationMode();
        ConfigManager.Set("allowGuests", "true");

        app.Until("[Menu]");
        app.Do("click Menu", "click Sign in");
        string refused = app.Do("click Continue as guest");
        Assert.Contains("Licence refused", refused);
        Assert.Contains("[OK]", refused);
        Assert.Contains("[Continue as guest]", app.Do("click OK"));
        // After OK, guest sign-in is offered again and no user is signed in.
        Assert.False(Singleton<UserProfileManager>.Instance.UserSignedIn);
    }

    /// <summary>
    /// The app past Demo mode's start, then as a granted guest sign-in leaves it.
    /// </summary>
    static App SignedInGuest()
    {
        var app = new App();
        app.Do("click", "click Yes", "click Cancel");
        AppSettings.ClearLocalOperationMode();
        // The profile is created directly, because a guest sign-in through the menu is refused in
        // these tests, as GuestSignInWhereAllowedIsRefusedTheSameWay shows.
        Singleton<UserProfileManager>.Instance.CreateGuestUserProfile("guest-1", "Sam");
        return app;
    }

    [Fact]
    public void SignedInProfileLogsOutAndRestarts()
    {
        using var app = SignedInGuest();
        // The name is set after sign-in and read when the profile opens, where it appears as the
        // organisation line.
        AppSettings.Persistent.displayName = "Northwind School";

        app.Do("click Menu");
        string profile = app.Do("click Profile");
        Assert.Contains("Signed in as Sam.", profile);
        Assert.Contains("Organisation: Northwind School", profile);
        Assert.Contains("step: Logo", app.Do("click Log out"));
        // Log out posts to the guest's app-logout path, which is found in the app log by the
        // guest's ID.
        Assert.Contains(app.Log, line => line.Contains("users/guest-1/app-logout"));
        Assert.False(Singleton<UserProfileManager>.Instance.UserSignedIn);
    }

    [Fact]
    public void GuestIsLoggedOutAfterTheTimeLimit()
    {
        using var app = SignedInGuest();
        // A limit of 1 is passed within the eight-second wait, which ends the session with a
        // message.
        ConfigManager.Set("maxGuestLoginTime", "1");

        Assert.Contains("Your guest session has ended.", app.Do("wait 8"));
        Assert.Contains("step: Logo", app.Do("click OK"));
        Assert.False(Singleton<UserProfileManager>.Instance.UserSignedIn);
    }

    [Fact]
    public void SharedDeviceLogsOutAtStart()
    {
        using var app = new App();
        var profiles = Singleton<UserProfileManager>.Instance;
        // An enrolled learner saved to storage together with a shared usage mode makes the restart
        // sign the learner out and return to the logo.
        profiles.userProfile = new UserProfile { userType = UserProfile.UserType.Enrolled, ID = "learner-1", displayName = "Kim" };
        profiles.Save(false);
        ConfigManager.Set("privacy/usageMode", "shared2");

        // RestartApp is called directly rather than through a click, so the one-second wait is
        // what brings up the restarted screen.
        ApplicationLauncher.RestartApp();
        Assert.Contains("step: Logo", app.Do("wait 1"));
        Assert.False(Singleton<UserProfileManager>.Instance.UserSignedIn);
    }
}
