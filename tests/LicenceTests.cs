/*
 * Builds just enough of a scene for the licence step to run: input, screen fade, LicenseManager,
 * intents, a system UI with a loading dialog, a player rig and a StepSequencer. Reflection wires
 * in the fields the scene setup would normally set. A two-node graph puts a LicenseSequence prefab
 * before a plain exit node. The LocalServer answers every request with the status and reply fields
 * and counts the requests. Persistent settings give the device token, sessions left and app
 * version that provisioning sends. One test checks that a refused provisioning halts the graph
 * with an error dialog. The other checks that a store login of an unknown type is rejected.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Mibeza;
using Mibeza.UI;
using Mibeza.Utility;
using Mibeza.VR;
using UnityEngine;
using Xunit;

public class LicenceTests : IDisposable
{
    readonly LocalServer server;
    readonly List<string> logs = new List<string>();
    readonly BSNodeGraph graph;
    readonly GenericStepNode licence, next;
    readonly DialogUI statusDialog;
    int status;
    string reply;
    int requests;

    public LicenceTests()
    {
        EngineLoop.Reset();
        UnityEngine.Debug.writer = System.IO.TextWriter.Null;
        Application.logMessageReceived += Log;
        server = new LocalServer(request =>
        {
            requests++;
            return (status, reply);
        });

        ConfigManager.HardReset();
        ConfigManager.Set("Licensing/endpoint", server.Url);
        _ = AppSettings.Persistent;
        AppSettings.Reset();
        AppSettings.Persistent.deviceSessionToken = "device-1";
        AppSettings.Persistent.sessionsRemaining = 3;
        AppSettings.Persistent.displayName = "School";
        // Keeps the first two parts of Application.version, so "1.2.3" becomes "1.2".
        AppSettings.Persistent.appVersion = string.Join(".", Application.version.Split('.'), 0, 2);

        BSInput.Current = new GameObject("input").AddComponent<BSInput>();
        new GameObject("fade").AddComponent<ScreenFade>();
        new GameObject("licensing").AddComponent<LicenseManager>();
        new GameObject("intents").AddComponent<IntentLaunchManager>();
        var ui = new GameObject("systemUI").AddComponent<SystemUIManager>();
        ui.uiOptions.Add(new SystemUIManager.UIOptions { popupType = SystemUIManager.UIType.Loading, dialogUI = Dialog("loading") });
        statusDialog = Dialog("status");
        Rig();
        new GameObject("Sequencer").AddComponent<StepSequencer>();

        graph = ScriptableObject.CreateInstance<BSNodeGraph>();
        licence = graph.AddNode<GenericStepNode>();
        licence.prefab = EngineLoop.NewPrefab("licence");
        var sequence = licence.prefab.AddComponent<LicenseSequence>();
        // statusDialog is a private field, so it is set through reflection. The first test waits
        // for this same dialog.
        Field(typeof(LicenseSequence), "statusDialog").SetValue(sequence, statusDialog);
        next = graph.AddNode<GenericStepNode>();
        // The first test checks that the graph never follows this exit while the licence is
        // refused.
        licence.GetOutputPort("exit").Connect(next.GetInputPort("enter"));
    }

    /// <summary>
    /// Looks only at non-public instance fields. An unknown name returns null, so the following
    /// SetValue call throws.
    /// </summary>
    static FieldInfo Field(Type type, string name) => type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

    static DialogUI Dialog(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<CanvasGroup>();
        return go.AddComponent<DialogUI>();
    }

    static void Rig()
    {
        var rig = new GameObject("rig");
        // Unity runs Awake on an inactive object's components only once it is activated. That
        // leaves room to inject the camera controller first.
        rig.SetActive(false);
        var view = new GameObject("camera");
        view.transform.parent = rig.transform;
        var playerRig = rig.AddComponent<PlayerRig>();
        // CameraController and ActiveRig are auto-properties, so reflection sets their backing
        // fields directly.
        Field(typeof(PlayerRig), "<CameraController>k__BackingField").SetValue(playerRig, view.AddComponent<CameraController>());
        var manager = new GameObject("rigs").AddComponent<PlayerRigManager>();
        Field(typeof(PlayerRigManager), "<ActiveRig>k__BackingField").SetValue(manager, playerRig);
    }

    void Log(string message, string stack, LogType type) => logs.Add(message);

    /// <summary>
    /// Returns RunUntil's result. Each step sleeps a millisecond so the server thread can answer,
    /// and the wait is bounded by 3000.
    /// </summary>
    bool Run(Func<bool> done) => EngineLoop.RunUntil(() =>
    {
        Thread.Sleep(1);
        return done();
    }, 3000);

    public void Dispose()
    {
        Application.logMessageReceived -= Log;
        server.Dispose();
        ConfigManager.HardReset();
        AppSettings.Reset();
        SecurePlayerPrefs.Save();
    }

    [Fact]
    public void RefusedProvisioningStopsTheSequenceOnAnError()
    {
        status = 403;
        reply = "{\"error\":\"no sessions left\"}";

        graph.PlayFrom(licence);

        Assert.True(Run(() => statusDialog.Running));
        // Runs the loop for its whole 100 limit, so that any late move off the licence node or
        // retry would show up in the next assertions.
        EngineLoop.RunUntil(() => false, 100);
        Assert.Same(licence, graph.current);
        Assert.True(statusDialog.Running);
        // The refusal causes exactly one request, with no retry.
        Assert.Equal(1, requests);
        // A 403 reply is logged as the sessions-exceeded error.
        Assert.Contains("Error: errors/sessionsExceeded", logs);
    }

    [Fact]
    public void StoreLoginOfAnUnknownKindIsNotAccepted()
    {
        status = 200;
        // The reply is a success, but its type is not one the login accepts.
        reply = "{\"type\":\"somethingElse\",\"sessionToken\":\"t\"}";
        new GameObject("profiles").AddComponent<UserProfileManager>();
        ReportingManager.RegisterHandler(new FENRATRAReporting());
        var manager = UnityEngine.Object.FindObjectOfType<LicenseManager>();
        bool done = false;
        // The login runs as a coroutine on the manager, so it advances only while EngineLoop runs.
        // done is set once it finishes.
        manager.StartCoroutine(Login(manager, () => done = true));

        Assert.True(Run(() => done));
        Assert.Equal(LicenseManager.ErrorCodes.CodeNotAccepted, manager.Status);
    }

    static System.Collections.IEnumerator Login(LicenseManager manager, Action done)
    {
        yield return manager.AppLoginIntegratorStore("store-key", "module");
        done();
    }
}
