/*
 * Launches the app through its first screens and checks the steps and texts shown. The paths
 * covered are a refused access code that leads to Demo content on Cancel, a store-key launch
 * refused with a Quit dialog, a refused EULA that is asked again, and a Validate button that stays
 * off for a short code.
 */
using System;
using Xunit;

/// <summary>
/// The launch path as a new user goes through it: logo, EULA, the licence step refused by the
/// backend replacement, then Demo mode's content selection.
/// </summary>
public class StartTests
{
    [Fact]
    public void RefusedCodeThenCancelGivesDemoContent()
    {
        using var app = new App();
        Assert.Contains("step: Logo", app.Screen);

        // A click with no label passes the logo screen.
        Assert.Contains("End User Licence Agreement", app.Do("click"));
        Assert.Contains("Enter your access code", app.Do("click Yes"));
        string refused = app.Do("type E123", "click Validate");
        Assert.Contains("Licence refused", refused);
        Assert.Contains("[Continue]", refused);
        Assert.Contains("Enter your access code", app.Do("click Continue"));

        string demo = app.Do("click Cancel");
        Assert.Contains("step: ContentSelection", demo);
        Assert.Contains("Welcome to Mibeza", demo);
        Assert.True(Mibeza.AppSettings.DemoMode);
    }

    [Fact]
    public void StoreKeyLaunchIsRefusedWithItsDialog()
    {
        // The launch extras are read from this variable; finally clears it so later tests launch
        // without a store key.
        Environment.SetEnvironmentVariable("MIBEZA_INTENT_EXTRAS", "storeKey=K1;launchModule=demo-scene");
        try
        {
            using var app = new App();
            app.Do("click", "click Yes");

            string refused = app.Until("Store login failed");
            Assert.Contains("step: Licence", refused);
            Assert.Contains("[Quit]", refused);
            // The log must record that the store-key login got a 403 answer.
            Assert.Contains(app.Log, line => line.Contains("applogin-integrator-storekey failed: HTTP/1.1 403"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("MIBEZA_INTENT_EXTRAS", null);
        }
    }

    [Fact]
    public void RefusedEulaIsAskedAgain()
    {
        using var app = new App();
        app.Do("click");

        string again = app.Do("click No");
        Assert.Contains("step: Eula", again);
        Assert.Contains("End User Licence Agreement", again);
        Assert.Contains("[No]", again);
        Assert.Contains("Enter your access code", app.Do("click Yes"));
    }

    [Fact]
    public void ShortCodeCannotBeValidated()
    {
        using var app = new App();
        app.Do("click", "click Yes");

        // Worked: the three characters of E12 leave Validate marked (off), and a click on it is
        // refused. Typing 3 makes E123, four characters, and the label then shows no (off) mark.
        Assert.Contains("[Validate](off)", app.Do("type E12"));
        Assert.Contains("is not interactable", app.Do("click Validate"));
        Assert.Contains("[Validate]\n", app.Do("type 3"));
    }
}
