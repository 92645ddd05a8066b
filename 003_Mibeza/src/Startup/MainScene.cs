using System.Collections.Generic;
using System.IO;
using CommandTerminal;
using I2.Loc;
using Mibeza.Audio;
using Mibeza.Avatars;
using Mibeza.UI;
using Mibeza.Utility;
using Mibeza.VR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// Build scene 0: the objects that the scene file would hold, created under one root that is
    /// built inactive and then activated, so that every serialized field is set before its Awake.
    /// The assets they reference are registered where the code loads them (Resources,
    /// Addressables).
    /// </summary>
    public static partial class MainScene
    {
        public const string Backend = "http://localhost:5080";

        public static void Load()
        {
            LoadLanguageSource();
            var sequences = ScriptableObject.CreateInstance<SequenceBank>();
            var avatars = DemoContent.Avatars();
            Resources.Register("BuildModuleManifest", DemoContent.Manifest(sequences));
            Resources.Register("NoVRRig", Rig());

            var root = Views.Object("Main", null, false).transform;

            var launcher = Views.Add<ApplicationLauncher>(root, "ApplicationLauncher");
            launcher.deploymentOptions = new[] { Deployment() };
            Views.Add<UserProfileManager>(root, "UserProfileManager");
            Views.Add<LicenseManager>(root, "LicenseManager");
            Views.Add<IntentLaunchManager>(root, "IntentLaunchManager");
            Views.Add<DocumentManager>(root, "DocumentManager");
            Views.Add<ScenarioManager>(root, "ScenarioManager");
            Views.Add<ReportingUpdater>(root, "ReportingUpdater");
            Views.Add<Terminal>(root, "Terminal");
            Views.Add<StepSequencer>(root, "StepSequencer").sequenceBank = sequences;
            Views.Add<AvatarManager>(root, "AvatarManager").avatarBank = avatars;

            var rigs = Views.Add<PlayerRigManager>(root, "PlayerRigManager");
            rigs.leftHand = Hand(root, "LeftHand");
            rigs.rightHand = Hand(root, "RightHand");

            var eventSystem = Views.Object("EventSystem", root);
            eventSystem.AddComponent<EventSystem>();
            eventSystem.AddComponent<InputSystemUIInputModule>().actionsAsset = InputActions();

            Views.Add<ScreenFade>(root, "ScreenFade");
            Views.Set(Views.Add<EnvironmentManager>(root, "EnvironmentManager"), "holdingEnvironment", Views.Object("HoldingEnvironment", root));
            Views.Add<AudioController>(root, "AudioController").mixer = new Mixer();
            Views.Add<BSMicrophone>(root, "Microphone");
            Views.Set(Views.Add<AzureSpeechRecognitionManager>(root, "SpeechRecognition"), "voiceModels", new[] { new LanguageModelMap { languageCode = "en", azureLanguageCode = "en-US" } });

            // Later children are drawn over earlier ones: the menus, then the common and system dialogs.
            var canvas = Views.Object("Canvas", root).transform;
            ApplicationUIPrefab.Build(canvas);
            var commonUI = Views.Add<CommonUIManager>(canvas, "CommonUI");
            Views.Set(commonUI, "holder", commonUI.transform);
            var systemUI = Views.Add<SystemUIManager>(canvas, "SystemUI");
            foreach (SystemUIManager.UIType type in System.Enum.GetValues(typeof(SystemUIManager.UIType)))
                systemUI.uiOptions.Add(new SystemUIManager.UIOptions { popupType = type, dialogUI = Views.Dialog(systemUI.transform, type + "Dialog") });

            AddAccount(root, canvas);
            AddContent(root, canvas);
            AddSteps(root, canvas);
            AddAnalysis(root, canvas);
            AddSpeech(root, canvas);
            AddTools(root, canvas);

            root.gameObject.SetActive(true);
        }

        // Each area of the program adds the scene objects that its jobs reach, in its own file.
        static partial void AddAccount(Transform root, Transform canvas);
        static partial void AddContent(Transform root, Transform canvas);
        static partial void AddSteps(Transform root, Transform canvas);
        static partial void AddAnalysis(Transform root, Transform canvas);
        static partial void AddSpeech(Transform root, Transform canvas);
        static partial void AddTools(Transform root, Transform canvas);

        /// <summary>
        /// The app's language source: Localisation/en.csv, one "term,text" a line; the text is
        /// everything after the first comma, with \n for a line break.
        /// </summary>
        static void LoadLanguageSource()
        {
            var source = new LanguageSourceData();
            int english = source.AddLanguage("English", "en");
            using (var reader = new StreamReader(typeof(MainScene).Assembly.GetManifestResourceStream("Mibeza.Startup.en.csv")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int comma = line.IndexOf(',');
                    if (comma > 0 && !line.StartsWith("#"))
                        source.AddTerm(line.Substring(0, comma)).Languages[english] = line.Substring(comma + 1).Replace("\\n", "\n");
                }
            }
            LocalizationManager.Sources.Clear();
            LocalizationManager.Sources.Add(source);
            // The language the scene's own texts are built in; ApplicationLauncher then sets the user's.
            LocalizationManager.CurrentLanguageCode = "en";
        }

        /// <summary>
        /// One deployment, id "localhost": every service is the backend replacement on this
        /// machine.
        /// </summary>
        static DeploymentOptions Deployment()
        {
            var options = ScriptableObject.CreateInstance<DeploymentOptions>();
            options.id = "localhost";
            options.launchGraph = LaunchGraph.Build();
            options.Global = new NetworkServiceInfo { endpoint = Backend, apikey = "local" };
            options.Licensing = new NetworkServiceInfo { endpoint = Backend, apikey = "local" };
            options.LMS = new NetworkServiceInfo { endpoint = Backend, apikey = "local" };
            options.SpeechToText = new NetworkServiceInfo { endpoint = "local", apikey = "local" };
            options.TextToSpeechAuth = new NetworkServiceInfo();
            options.TextToSpeechHost = new NetworkServiceInfo();
            options.TTS_Azure = new NetworkServiceInfo { endpoint = "local", apikey = "local" };
            options.privacy = new Privacy();
            options.captionsEnabled = true;
            return options;
        }

        /// <summary>
        /// The desktop rig (Resources/NoVRRig): eye, camera controller with its camera, hand
        /// targets.
        /// </summary>
        static GameObject Rig()
        {
            var prefab = EngineLoop.NewPrefab("NoVRRig");
            prefab.SetActive(false);
            var rig = prefab.AddComponent<PlayerRig>();
            var view = new GameObject("CameraController");
            view.transform.SetParent(prefab.transform, false);
            view.AddComponent<CameraController>();
            var eye = new GameObject("Eye");
            eye.transform.SetParent(view.transform, false);
            var camera = new GameObject("Camera");
            camera.transform.SetParent(eye.transform, false);
            camera.AddComponent<Camera>();
            // The body-swap effect in front of the camera (PelnetropingCameraFX, its blank material).
            var swap = new GameObject("PelnetroFX");
            swap.transform.SetParent(camera.transform, false);
            swap.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Pelnetro"));
            swap.AddComponent<PelnetropingCameraFX>();
            rig.eyeTarget = eye.transform;
            rig.leftHandTarget = new GameObject("LeftHandTarget").transform;
            rig.leftHandTarget.SetParent(prefab.transform, false);
            rig.rightHandTarget = new GameObject("RightHandTarget").transform;
            rig.rightHandTarget.SetParent(prefab.transform, false);
            return prefab;
        }

        static GameObject Hand(Transform root, string name)
        {
            var hand = new GameObject(name);
            hand.transform.SetParent(root, false);
            hand.AddComponent<FollowTransform>();
            return hand;
        }

        /// <summary>
        /// The input actions asset: the UI map that NoVR_Input reads, and the keyboard controls.
        /// </summary>
        static InputActionAsset InputActions()
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            var ui = asset.AddActionMap("UI");
            ui.AddAction("point", "<Mouse>/position");
            ui.AddAction("click", "<Mouse>/leftButton");
            var keys = asset.AddActionMap("keyboardControls");
            keys.AddAction("next", "<Keyboard>/tab");
            keys.AddAction("cancel", "<Keyboard>/escape");
            keys.AddAction("submit", "<Keyboard>/enter");
            keys.AddAction("pause", "<Keyboard>/p");
            keys.AddAction("readtext", "<Keyboard>/r");
            return asset;
        }
    }
}
