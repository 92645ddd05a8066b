using System.IO;
using System.Linq;
using CommandTerminal;
using Mibeza.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// Scene 0's tools: keyboard navigation, the screen reader and its bank, speech control, the
    /// magnifier, developer mode with its overlays, the feedback tool and the in-game animation
    /// editor.
    /// </summary>
    public static partial class MainScene
    {
        static partial void AddTools(Transform root, Transform canvas)
        {
            // The scene's input module points at the asset's pointer actions, as the scene file holds it.
            var module = root.GetComponentInChildren<InputSystemUIInputModule>(true);
            module.point = InputActionReference.Create(module.actionsAsset.FindAction("UI/point"));
            module.leftClick = InputActionReference.Create(module.actionsAsset.FindAction("UI/click"));

            Views.Add<UINavigator>(root, "UINavigator").elementFocusIndicatorPrefab = FocusIndicator();
            Views.Add<ScreenReaderManager>(root, "ScreenReader").gameObject.AddComponent<AudioSource>();
            root.GetComponentInChildren<AudioController>(true).appScreenReaderBank = ScreenReaderBank();
            Views.Add<SpeechButtonController>(root, "SpeechControl");
            AddMagnifier(canvas);
            AddDebugMode(root, canvas);
            AddFeedbackTool(canvas);
            AddAnimationEditor(canvas);
        }

        /// <summary>
        /// The highlight that the navigator puts on the focused element: a marker in world-space
        /// text, which the screen reader does not read as the element's label.
        /// </summary>
        static GameObject FocusIndicator()
        {
            var prefab = Views.Prefab("FocusIndicator");
            prefab.AddComponent<TextMeshPro>().text = "(focused)";
            return prefab;
        }

        /// <summary>
        /// The app's screen-reader bank: the texts of ScreenReader/MibezaApp.csv (locale,ID,text),
        /// whose spoken clips the downloads host serves as MibezaApp.zip.
        /// </summary>
        static ScreenReaderBank ScreenReaderBank()
        {
            var bank = ScriptableObject.CreateInstance<ScreenReaderBank>();
            bank.fileName = "MibezaApp";
            string csv;
            using (var reader = new StreamReader(typeof(MainScene).Assembly.GetManifestResourceStream("Mibeza.Startup.ScreenReader.csv")))
                csv = reader.ReadToEnd();
            foreach (var locale in new CSVUtility().DeserializeCSV<BankRow>(csv).GroupBy(row => row.locale))
                bank.banks.Add(new ScreenReaderBank.AudioBank { locale = locale.Key, audioDatas = locale.Select(row => new ScreenReaderBank.AudioData { ID = row.ID, text = row.text }).ToList() });
            return bank;
        }

        class BankRow
        {
            public string locale;
            public string ID;
            public string text;
        }

        /// <summary>
        /// The magnifier: its camera, the lens with the zoomed image, and the panel of zoom and
        /// lens buttons.
        /// </summary>
        static void AddMagnifier(Transform canvas)
        {
            var magnifier = Views.Add<Magnifier>(canvas, "Magnifier");
            var ui = Views.Add<MagnifierUI>(magnifier.transform, "MagnifierUI");
            Views.Text(ui.transform, "Title", Localisation.GetText("accessibility/magnifier"));
            Views.Set(ui, "zoomOut", Views.Button(ui.transform, "ZoomOut", "-"));
            Views.Set(ui, "currentZoom", Views.Text(ui.transform, "Zoom"));
            Views.Set(ui, "zoomIn", Views.Button(ui.transform, "ZoomIn", "+"));
            foreach (var button in new[] { "smallLens", "largeLens", "hideLens" })
                Views.Set(ui, button, Views.Button(ui.transform, button, Localisation.GetText("magnifier/" + button)));
            Views.Set(magnifier, "magnifierUI", ui);
            Views.Set(magnifier, "magnifierCamera", Views.Object("Camera", magnifier.transform).AddComponent<Camera>());
            var holder = Views.Object("LensHolder", magnifier.transform);
            var lens = Views.Object("Lens", holder.transform).GetComponent<RectTransform>();
            var image = Views.Add<RawImage>(lens, "Image");
            Views.Set(magnifier, "lensHolder", holder);
            Views.Set(magnifier, "lens", lens);
            Views.Set(magnifier, "lensRectTransform", lens);
            Views.Set(magnifier, "outputRawImage", image);
            Views.Set(magnifier, "outputRawImageRectTransform", image.GetComponent<RectTransform>());
        }

        /// <summary>
        /// Developer mode's controller with the scene's terminal and its overlays: current info,
        /// video info, the LLM and the shortcut buttons.
        /// </summary>
        static void AddDebugMode(Transform root, Transform canvas)
        {
            var controller = Views.Add<DebugModeController>(root, "DebugMode");
            controller.terminalOverlay = root.GetComponentInChildren<Terminal>(true);
            var info = Views.Add<DebugInfoOverlay>(canvas, "InfoOverlay");
            info.nodeIDText = Views.Text(info.transform, "Node");
            info.moduleIDText = Views.Text(info.transform, "Module");
            info.transcriptText = Views.Text(info.transform, "Transcript");
            controller.currentInfoOverlay = info.gameObject;
            controller.videoInfoOverlay = Overlay(canvas, "VideoInfoOverlay", "debug/videoInfo");
            controller.LLMOverlay = Overlay(canvas, "LLMOverlay", "debug/llm");
            var shortcuts = Views.Add<ShortcutOverlay>(canvas, "ShortcutOverlay");
            foreach (var button in new[] { "skip", "fastForward", "rewind" })
                Views.Set(shortcuts, button + "Button", Views.Button(shortcuts.transform, button, Localisation.GetText("debug/" + button)));
            controller.shortcutOverlay = shortcuts.gameObject;
        }

        static GameObject Overlay(Transform canvas, string name, string term)
        {
            var overlay = Views.Object(name, canvas);
            Views.Text(overlay.transform, "Text", Localisation.GetText(term));
            return overlay;
        }

        /// <summary>
        /// The feedback tool: the report button and the panel with a comment, submit, its status
        /// and close.
        /// </summary>
        static void AddFeedbackTool(Transform canvas)
        {
            var tool = Views.Add<FeedbackTool>(canvas, "FeedbackTool");
            tool.reportButton = Views.Button(tool.transform, "Report", Localisation.GetText("feedback/report"));
            var panel = Views.Panel(tool.transform, "FeedbackPanel");
            Views.Text(panel.transform, "Title", Localisation.GetText("feedback/header"));
            tool.commentInput = Views.Add<TMP_InputField>(panel.transform, "Comment");
            tool.submitButton = Views.Button(panel.transform, "Submit", Localisation.GetText("SUBMIT"));
            tool.sendStatus = Views.Text(panel.transform, "Status");
            tool.closeFeedbackPanelButton = Views.Button(panel.transform, "Close", Localisation.GetText("CLOSE"));
            tool.feedbackPanel = panel.gameObject;
        }

        /// <summary>
        /// The in-game animation editor, built inactive: the part's information, its timeline
        /// (the directions' dropdowns, the line with its head and event icons, time and index),
        /// attract-attention, play and step buttons, add and delete an event, exit. The debug
        /// panel's button opens it over the running experience, and Exit shows that button again;
        /// the progression bar that it steps with is "ScreenSpaceUI".
        /// </summary>
        static void AddAnimationEditor(Transform canvas)
        {
            if (!canvas.GetComponentInChildren<ProgressionControls>(true))
                ProgressionBar(canvas);
            var holder = Views.Object("AnimationEditor", canvas, false);
            var editor = Views.Add<ScriptAnimEditor>(holder.transform, "Editor");
            editor.ui = holder.AddComponent<Canvas>();
            Views.Text(holder.transform, "PartInfoText");
            Views.Text(holder.transform, "AnimInfoText");
            var timeline = Views.Object("Timeline", holder.transform).transform;
            editor.timelineUI = timeline;
            editor.subjectDropdown = Dropdown<Mibeza.InGameEditor.AvatarDropdown>(timeline, "Subject");
            editor.lookatDropdown = Dropdown<Mibeza.InGameEditor.AvatarDropdown>(timeline, "LookAt");
            editor.lookatDropdown.GetComponent<Mibeza.InGameEditor.AvatarDropdown>().useValidAvatarTargets = true;
            editor.animationDropdown = Dropdown<Mibeza.InGameEditor.AnimationDropdown>(timeline, "Animation");
            editor.stanceDropdown = Dropdown<Mibeza.InGameEditor.StanceDropdown>(timeline, "Stance");
            editor.emotionDropdown = Dropdown<Mibeza.InGameEditor.EmotionDropdown>(timeline, "Emotion");
            Views.Button(timeline, "Line", "", editor.TimelineClicked);
            Views.Button(timeline, "Head", "|", editor.OnHeadSelected);
            Views.Object("Events", timeline);
            Views.Text(timeline, "Timecode");
            Views.Text(timeline, "Index");
            var icon = Views.Prefab("AnimationEvent");
            icon.AddComponent<Image>();
            icon.AddComponent<Button>();
            Views.Text(icon.transform, "Text");
            Views.Set(editor, "eventIconPrefab", icon);
            var attract = Views.Object("AttractAvatars", holder.transform);
            editor.attractAvatarsToggle = attract.AddComponent<Toggle>();
            Views.Text(attract.transform, "Label", Localisation.GetText("animationEditor/attract"));
            editor.pauseText = Views.Button(holder.transform, "PlayState", "", editor.Press_PlayStateButton).GetComponentInChildren<TMP_Text>(true);
            Views.Button(holder.transform, "Previous", Localisation.GetText("animationEditor/previous"), editor.Press_PreviousButton);
            Views.Button(holder.transform, "Next", Localisation.GetText("animationEditor/next"), editor.Press_NextButton);
            Views.Button(holder.transform, "PlayPart", Localisation.GetText("animationEditor/playPart"), editor.PlayPart);
            Views.Button(holder.transform, "AddEvent", Localisation.GetText("animationEditor/addEvent"), editor.AddAnimationEvent);
            Views.Button(holder.transform, "DeleteEvent", Localisation.GetText("animationEditor/deleteEvent"), editor.DeleteAnimationEvent);
            Views.Button(holder.transform, "Exit", Localisation.GetText("animationEditor/exit"), editor.Exit);

            var debug = canvas.GetComponentInChildren<DebugMenuUI>(true);
            var open = Views.Button(debug.transform, "AnimationEditor", Localisation.GetText("animationEditor/open"));
            UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(open.onClick, holder.SetActive, true);
            UnityEditor.Events.UnityEventTools.AddBoolPersistentListener(open.onClick, open.gameObject.SetActive, false);
            editor.setupObject = open.gameObject;
        }

        static TMP_Dropdown Dropdown<T>(Transform parent, string name) where T : Component
        {
            var dropdown = Views.Add<TMP_Dropdown>(parent, name);
            dropdown.gameObject.AddComponent<T>();
            return dropdown;
        }

        /// <summary>
        /// The progression bar (rewind, pause, fast forward) of the on-screen UI, "ScreenSpaceUI".
        /// Its animator slides the bar in; without the animation the bar stays out of view. The
        /// pause button's first child is its icon.
        /// </summary>
        static void ProgressionBar(Transform canvas)
        {
            var bar = Views.Add<ProgressionControls>(canvas, "ScreenSpaceUI");
            var onscreen = Views.Object("OnScreen", bar.transform);
            onscreen.AddComponent<Animator>();
            Views.Set(bar, "onscreenUI", onscreen);
            Views.Set(bar, "VRUI", Views.Object("VR", bar.transform, false));
            var buttons = Views.Object("Bar", onscreen.transform, false).transform;
            Views.Set(bar, "rewindButton", Views.Button(buttons, "Rewind", Localisation.GetText("debug/rewind")));
            var pause = Views.Object("Pause", buttons);
            Views.Add<Image>(pause.transform, "Icon");
            pause.AddComponent<Image>();
            Views.Set(bar, "pauseButton", pause.AddComponent<Button>());
            Views.Set(bar, "fastForwardButton", Views.Button(buttons, "FastForward", Localisation.GetText("debug/fastForward")));
        }
    }
}
