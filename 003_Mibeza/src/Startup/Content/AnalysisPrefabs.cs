/*
 * Builds the analysis-side sequence prefabs in code rather than from scene assets. Each public
 * method starts from LaunchPrefabs.Sequence<T>, fetches that sequence component and hangs child
 * objects made by the Views helpers under its root. It then wires them into the component, through
 * public fields directly or through Views.Set with the field's name as a string. Private helpers
 * build nested templates (a recording dialog, result panels, assessment buttons and panels, a
 * transcript panel) that are stored on a component as prefabs rather than placed in the scene. The
 * methods share no state, and each call returns a new object tree.
 */
using System.Collections.Generic;
using Mibeza.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The sequence prefabs of recording, playback and analysis, each with the views that its code
    /// looks up or has serialized.
    /// </summary>
    public static class AnalysisPrefabs
    {
        /// <summary>
        /// The Recording sequence: the recording dialog (meter, control panel with its start/stop
        /// toggle and countdown, skip), the slides variant, the floating countdown, the reminders
        /// and the two type-in dialogs used when voiceAlternativeInput is on.
        /// </summary>
        public static GameObject Recording()
        {
            // Sequence<RecordingSequence> returns a root that already carries the sequence
            // component, so GetComponent on the next line finds it rather than adding one.
            var prefab = LaunchPrefabs.Sequence<RecordingSequence>("Recording");
            var recording = prefab.GetComponent<RecordingSequence>();
            // RecordingUI is called twice, regular and slides, so both dialogs get an identical
            // meter and control panel; each call hands its own panel back through the out
            // parameter.
            recording.recordingUI = RecordingUI(prefab.transform, "RecordingUI", out var panel);
            Views.Set(recording, "recordingControlPanel", panel);
            recording.slidesRecordingUI = RecordingUI(prefab.transform, "SlidesRecordingUI", out var slidesPanel);
            Views.Set(recording, "slidesRecordingControlPanel", slidesPanel);
            // The Skip button sits under the regular control panel only and calls that panel's
            // SkipRecording, so the slides dialog built above has no skip button of its own.
            Views.Set(recording, "skipRecordingButton", Views.Button(panel.transform, "Skip", Localisation.GetText("SKIP"), panel.SkipRecording));

            // The control panel shows the countdown; the floating one is its VR placement.
            var countdown = Views.Add<CountdownUI>(prefab.transform, "FloatingCountdown", false);
            // The countdown's Count text and Animator are created here because CountdownUI reads
            // them from serialized fields, not from its children.
            Views.Set(countdown, "countTextElement", Views.Text(countdown.transform, "Count"));
            Views.Set(countdown, "animator", countdown.gameObject.AddComponent<Animator>());
            recording.floatingCountdownUI = countdown;

            // Reminders is nested one level under a ReminderAnchor object, and only the inner
            // object is kept, so the anchor is reachable only as its parent.
            var reminders = Views.Object("Reminders", Views.Object("ReminderAnchor", prefab.transform).transform);
            reminders.AddComponent<CanvasGroup>();
            var reminderPanel = reminders.AddComponent<ReminderPanelUI>();
            // Item is a template held in itemPrefab, with separate Items as the holder. Its Image
            // and Text children are created but assigned to no field here.
            var item = Views.Object("Item", reminders.transform, false);
            item.AddComponent<CanvasGroup>();
            Views.Object("Image", item.transform);
            Views.Text(item.transform, "Text");
            Views.Set(reminderPanel, "itemPrefab", item);
            Views.Set(reminderPanel, "itemHolder", Views.Object("Items", reminders.transform).transform);
            Views.Set(recording, "reminderPanel", reminderPanel);

            // The last argument is 0 here, as in the other dialogs whose buttons are added by hand
            // below.
            var init = Views.Dialog(prefab.transform, "TypeInInit", 0);
            var start = init.gameObject.AddComponent<FreeformTypeInPanelManager>();
            // Find relies on Views.Dialog having made a child named Description with a
            // TextMeshProUGUI; if it is missing, Find returns null and GetComponent throws a
            // NullReferenceException.
            start.instructionText = init.transform.Find("Description").GetComponent<TextMeshProUGUI>();
            var startButton = Views.Button(init.transform, "StartTyping", "");
            Views.Set(start, "startTypingButton", startButton);
            // The true argument makes GetComponentInChildren also search inactive children, so the
            // label is found even if the button's text object starts disabled.
            Views.Set(start, "startTypingButtonText", startButton.GetComponentInChildren<TextMeshProUGUI>(true));
            Views.Set(recording, "typeInInitDialogUI", init);
            Views.Set(recording, "freeformTypeInPanelManager", start);

            // A second dialog holds the answer form. Its handler is added to the dialog's own
            // GameObject, and both are stored on the sequence as well.
            var form = Views.Dialog(prefab.transform, "TypeIn", 0);
            var handler = form.gameObject.AddComponent<FreeformTypeInFormHandler>();
            // As with Description above, this depends on the dialog having a child named Title.
            handler.panelTitleText = form.transform.Find("Title").GetComponent<TextMeshProUGUI>();
            var field = Views.Add<TMP_InputField>(form.transform, "Answer");
            Views.Set(handler, "typeInInputField", field);
            // The placeholder text is made a child of the input field and is also stored on the
            // handler.
            Views.Set(handler, "placeHolderText", Views.Text(field.transform, "Placeholder"));
            // No click callback is passed for Submit, unlike Skip above; only the button reference
            // is handed to the handler.
            Views.Set(handler, "submitButtonUI", Views.Button(form.transform, "Submit", Localisation.GetText("SUBMIT")));
            Views.Set(recording, "typeInDialogUI", form);
            Views.Set(recording, "freeformTypeInFormHandler", handler);

            // controllerParent points back at the sequence's own root transform.
            Views.Set(recording, "controllerParent", prefab.transform);
            return prefab;
        }

        /// <summary>
        /// A recording dialog: the meter (status, error and time texts, VU bars) and the control
        /// panel with its instructions, start/stop toggle and countdown.
        /// </summary>
        static DialogUI RecordingUI(Transform parent, string name, out RecordingControlPanel panel)
        {
            // Each recording dialog gets its own meter and control panel; the caller receives the
            // dialog as the return value and the panel through the out parameter.
            var dialog = Views.Dialog(parent, name, 0);
            var meter = Views.Add<RecordingMeterUI>(dialog.transform, "Meter");
            Views.Set(meter, "animator", meter.gameObject.AddComponent<Animator>());
            var bars = Views.Add<VUMeterUI>(meter.transform, "VU");
            // A freshly constructed Gradient is assigned so the VU bars' colour field is never
            // null.
            Views.Set(bars, "color", new Gradient());
            // vuMeterUI takes the bars' GameObject, not the VUMeterUI component itself.
            Views.Set(meter, "vuMeterUI", bars.gameObject);
            Views.Set(meter, "volumeMeter", Views.Add<Image>(meter.transform, "Level"));
            Views.Set(meter, "statusText", Views.Text(meter.transform, "Status"));
            Views.Set(meter, "errorText", Views.Text(meter.transform, "Error"));
            Views.Set(meter, "timerText", Views.Text(meter.transform, "Timer"));
            Views.Set(meter, "remainingTimeText", Views.Text(meter.transform, "Remaining"));

            // The out parameter must be assigned before the method returns, which C# enforces.
            panel = Views.Add<RecordingControlPanel>(dialog.transform, "ControlPanel");
            panel.recordingMeter = meter;
            panel.instructionText = Views.Text(panel.transform, "Instructions");
            var toggle = Views.Button(panel.transform, "Toggle", "");
            // The toggle's Animator is added but not stored; the panel only keeps the toggle
            // button itself.
            toggle.gameObject.AddComponent<Animator>();
            Views.Set(panel, "toggleButtonUI", toggle);
            // This Countdown is a plain object with a Count text, stored as a GameObject. It is
            // separate from the CountdownUI that Recording builds as the floating countdown.
            var countdown = Views.Object("Countdown", panel.transform);
            Views.Text(countdown.transform, "Count");
            Views.Set(panel, "countdownUI", countdown);
            return dialog;
        }

        /// <summary>
        /// The Playback sequence: the popup shown while the take plays, with its skip button, and
        /// the no-voice popup.
        /// </summary>
        public static GameObject Playback()
        {
            var prefab = LaunchPrefabs.Sequence<PlaybackSequence>("Playback");
            var playback = prefab.GetComponent<PlaybackSequence>();
            // The no-voice dialog is built with 2, and Texts fills its title, text and two button
            // labels from the four localisation keys in order.
            var noVoice = Views.Dialog(prefab.transform, "NoVoiceRecorded", 2);
            Views.Texts(noVoice.transform, "dialog/noVoiceRecorded/title", "dialog/noVoiceRecorded/text", "BACK", "CONTINUE");
            playback.noVoiceRecordedPopup = noVoice;
            var playing = Views.Object("Playing", prefab.transform);
            playing.AddComponent<CanvasGroup>();
            // skipPopup is the PopupUI on the Playing object, which also carries the CanvasGroup
            // added just before.
            Views.Set(playback, "skipPopup", playing.AddComponent<PopupUI>());
            Views.Text(playing.transform, "Text", Localisation.GetText("dialog/playback/playing"));
            // The Skip button's click goes straight to playback.RequestSkip.
            Views.Button(playing.transform, "Skip", Localisation.GetText("SKIP"), playback.RequestSkip);
            return prefab;
        }

        /// <summary>
        /// The AnalysisReview sequence: the review dialog (shown on awake, as its RunCR only marks
        /// it visible) with its title, description, pages of panel buttons and their pagination,
        /// continue, and the panels of word count, pitch, volume and filler words.
        /// </summary>
        public static GameObject AnalysisReview()
        {
            var prefab = LaunchPrefabs.Sequence<AnalysisReviewSequence>("AnalysisReview");
            var dialog = Views.Object("Review", prefab.transform);
            dialog.AddComponent<CanvasGroup>();
            var review = dialog.AddComponent<GenericAdvancedAnalysisUI>();
            // showOnAwake is set to true, so the review dialog needs no separate call to appear.
            Views.Set(review, "showOnAwake", true);
            var home = Views.Panel(dialog.transform, "HomePanel");
            review.homePanel = home.gameObject;
            review.titleText = Views.Text(home.transform, "Title");
            review.descriptionText = Views.Text(home.transform, "Description");
            review.pagesHolder = Views.Object("Pages", home.transform).transform;
            // The pagination control sits in the home panel but pages through pagesHolder, which
            // therefore has to exist first.
            review.pagination = ContentSelectionPrefabs.Pagination(home.transform, review.pagesHolder);
            // Continue calls review.AssignContinueState directly on click.
            Views.Button(home.transform, "Continue", Localisation.GetText("CONTINUE"), review.AssignContinueState);
            review.panelsHolder = Views.Object("Panels", dialog.transform).transform;
            // Both arrays hold six entries left at their struct defaults: transparent black
            // colours and zero-length fills.
            review.gradeColors = new Color[6];
            review.gradeChipFillLengths = new Vector2[6];

            // The page template's Buttons holder gets a GridLayoutGroup, so review buttons are
            // laid out in a grid on each page.
            var page = Views.Prefab("ReviewPage");
            page.AddComponent<CanvasGroup>();
            var pageUI = page.AddComponent<AnalysisReviewPageUI>();
            Views.Set(pageUI, "title", Views.Text(page.transform, "Title"));
            pageUI.buttonsHolder = Views.Object("Buttons", page.transform).transform;
            Views.Set(pageUI, "gridLayout", pageUI.buttonsHolder.gameObject.AddComponent<GridLayoutGroup>());
            review.pagePrefab = page;

            var button = Views.Prefab("ReviewButton");
            button.AddComponent<Image>();
            button.AddComponent<Button>();
            var analysisButton = button.AddComponent<AnalysisButton>();
            // buttonBG is the same Image added to the root two lines above, fetched back with
            // GetComponent.
            analysisButton.buttonBG = button.GetComponent<Image>();
            analysisButton.title = Views.Text(button.transform, "Text");
            analysisButton.overallScoreText = Views.Text(button.transform, "Grade");
            analysisButton.statsText = Views.Text(button.transform, "Statistic");
            analysisButton.gradeChip = Views.Add<Image>(button.transform, "Chip");
            // Fill is a child of Chip, so the fill image is drawn inside the grade chip.
            analysisButton.gradeChipFill = Views.Add<Image>(analysisButton.gradeChip.transform, "Fill");
            analysisButton.busyOverlay = Views.Object("Busy", button.transform, false);
            review.buttonPrefab = button;

            // Word count and filler words take their statistic text in statisticsText, while pitch
            // and volume take it in scoreText; ResultPanel is told which field to use.
            review.panelPrefabs = new[]
            {
                ResultPanel<WordCountPanelUI>("WordCountPanel", "statisticsText"),
                ResultPanel<PitchIntonationPanelUI>("PitchPanel", "scoreText"),
                ResultPanel<MicrophoneVolumeAveragePanelUI>("VolumePanel", "scoreText"),
                ResultPanel<FillerWordsPanelUI>("FillerWordsPanel", "statisticsText"),
            };
            return prefab;
        }

        /// <summary>
        /// A result panel: its title, statistic (or score) text, description and back button.
        /// </summary>
        static GameObject ResultPanel<T>(string name, string statisticField) where T : Component
        {
            // The Component constraint on T is what lets AddComponent<T> be called on the prefab.
            var prefab = Views.Prefab(name);
            prefab.AddComponent<CanvasGroup>();
            var panel = prefab.AddComponent<T>();
            Views.Set(panel, "titleText", Views.Text(prefab.transform, "Title"));
            // statisticField names the field that receives the Statistic text, so one helper
            // serves panels that call it differently.
            Views.Set(panel, statisticField, Views.Text(prefab.transform, "Statistic"));
            Views.Set(panel, "descriptionText", Views.Text(prefab.transform, "Description"));
            Views.Set(panel, "backButton", Views.Button(prefab.transform, "Back", ""));
            return prefab;
        }

        /// <summary>
        /// The DynamicAnalytics sequence: the report dialog with its loading, main (title, pages of
        /// assessment buttons, exit), error and assessment panels.
        /// </summary>
        public static GameObject DynamicAnalytics()
        {
            var prefab = LaunchPrefabs.Sequence<DynamicAnalyticsSequence>("DynamicAnalytics");
            var sequence = prefab.GetComponent<DynamicAnalyticsSequence>();
            var dialog = Views.Dialog(prefab.transform, "Report", 0);
            Views.Set(sequence, "dialogUI", dialog);
            // The Loading, Main, Error and Assessment panels are all created with false.
            var loading = Views.Panel(dialog.transform, "Loading", false);
            Views.Text(loading.transform, "Text", Localisation.GetText("LOADING"));
            Views.Set(sequence, "loadingPanel", loading);

            var main = Views.Panel(dialog.transform, "Main", false);
            Views.Set(sequence, "mainPanel", main);
            Views.Set(sequence, "popupTitle", Views.Text(main.transform, "Title"));
            var pages = Views.Object("Pages", main.transform).transform;
            // The Pages object serves both as buttonsHolder and as the area the pagination pages
            // through.
            Views.Set(sequence, "buttonsHolder", pages);
            Views.Set(sequence, "pagination", ContentSelectionPrefabs.Pagination(main.transform, pages));
            // The Exit button is labelled with the CONTINUE text.
            Views.Set(sequence, "exitButton", Views.Button(main.transform, "Exit", Localisation.GetText("CONTINUE")));
            // The assessment page template has only a CanvasGroup and no layout group, unlike the
            // review page's grid.
            var page = Views.Prefab("AssessmentPage");
            page.AddComponent<CanvasGroup>();
            Views.Set(sequence, "buttonsPagePrefab", page);
            Views.Set(sequence, "buttonPrefab", AssessmentButton());

            var error = Views.Panel(dialog.transform, "Error", false);
            Views.Text(error.transform, "Title", Localisation.GetText("analytics/error/header"));
            Views.Text(error.transform, "Text", Localisation.GetText("analytics/error/text"));
            Views.Set(sequence, "errorPanel", error);
            Views.Set(sequence, "errorButton", Views.Button(error.transform, "Close", Localisation.GetText("CONTINUE")));

            var analysis = Views.Panel(dialog.transform, "Assessment", false);
            Views.Set(sequence, "analysisPanel", analysis);
            Views.Set(sequence, "analysisPanelHolder", Views.Object("Holder", analysis.transform).transform);
            Views.Set(sequence, "closeAnalysisButton", Views.Button(analysis.transform, "Close", Localisation.GetText("BACK")));
            Views.Set(sequence, "analysisPanelPrefab", AssessmentPanel());
            return prefab;
        }

        /// <summary>
        /// Three configs map each grade to a chip colour and fill size: Poor is red and 20 wide,
        /// Good is amber (1, 0.8, 0) and 40 wide, Excellent is green and 60 wide, all 6 high. Each
        /// call returns a new array, so a button and a panel never share one.
        /// </summary>
        static DynamicAnalysisButtonUIConfig[] GradeConfigs()
        {
            return new[]
            {
                new DynamicAnalysisButtonUIConfig { grade = Grade.Poor, chipColour = Color.red, chipFillLength = new Vector2(20, 6) },
                new DynamicAnalysisButtonUIConfig { grade = Grade.Good, chipColour = new Color(1f, 0.8f, 0f), chipFillLength = new Vector2(40, 6) },
                new DynamicAnalysisButtonUIConfig { grade = Grade.Excellent, chipColour = Color.green, chipFillLength = new Vector2(60, 6) },
            };
        }

        /// <summary>
        /// An assessment's button: its title, the grade or status text, the grade chip, the lock
        /// and busy marks.
        /// </summary>
        static GameObject AssessmentButton()
        {
            var prefab = Views.Prefab("AssessmentButton");
            // The Image is added before the Button, so the button's root already has a graphic to
            // show.
            prefab.AddComponent<Image>();
            var button = prefab.AddComponent<DynamicAnalysisButton>();
            Views.Set(button, "button", prefab.AddComponent<Button>());
            Views.Set(button, "title", Views.Text(prefab.transform, "Text"));
            Views.Set(button, "infoText", Views.Text(prefab.transform, "Info"));
            // The grade chip's Image serves as gradeChipParent, and its nested Fill is what
            // changes size per grade.
            var chip = Views.Add<Image>(prefab.transform, "Chip");
            Views.Set(button, "gradeChipParent", chip);
            Views.Set(button, "gradeChipFill", Views.Add<Image>(chip.transform, "Fill"));
            Views.Set(button, "lockIcon", Views.Add<Image>(prefab.transform, "Lock"));
            // The busy overlay is created with false, like the one on the review button.
            Views.Set(button, "busyOverlay", Views.Object("Busy", prefab.transform, false));
            Views.Set(button, "gradeConfigs", GradeConfigs());
            return prefab;
        }

        /// <summary>
        /// An assessment's panel: title, feedback, grade, one page of text, and the transcript
        /// panel that its extra button opens.
        /// </summary>
        static GameObject AssessmentPanel()
        {
            var prefab = Views.Prefab("AssessmentPanel");
            var panel = prefab.AddComponent<DynamicAnalysisPanel>();
            // Most of the panel's views go under Main; only Unused and Extra are direct children
            // of the root.
            var main = Views.Panel(prefab.transform, "Main");
            Views.Set(panel, "mainPanelCanvasGroup", main);
            Views.Set(panel, "title", Views.Text(main.transform, "Title"));
            Views.Set(panel, "gradeText", Views.Text(main.transform, "Grade"));
            Views.Set(panel, "icon", Views.Add<Image>(main.transform, "Icon"));
            var chip = Views.Add<Image>(main.transform, "Chip");
            Views.Set(panel, "gradeChipParent", chip);
            Views.Set(panel, "gradeChipFill", Views.Add<Image>(chip.transform, "Fill"));
            Views.Set(panel, "gradeConfigs", GradeConfigs());
            var pages = Views.Object("Pages", main.transform);
            var page = Views.Object("Page", pages.transform);
            page.AddComponent<CanvasGroup>();
            var primary = Views.Text(page.transform, "Feedback");
            Views.Set(panel, "primaryText", primary);
            // A single page is listed, and its only text column is the same Feedback text stored
            // as primaryText.
            Views.Set(panel, "pages", new List<DynamicAnalysisPanel.PageWithColumns> { new DynamicAnalysisPanel.PageWithColumns { pageObject = page, textColumns = new List<TextMeshProUGUI> { primary } } });
            Views.Set(panel, "pagination", ContentSelectionPrefabs.Pagination(main.transform, pages.transform));
            // The Unused holder sits under the root, outside Main and its Pages.
            Views.Set(panel, "unusedPagesHolder", Views.Object("Unused", prefab.transform).transform);
            Views.Set(panel, "extraPanelButton", Views.Button(main.transform, "Transcript", ""));
            var extra = Views.Panel(prefab.transform, "Extra");
            Views.Set(panel, "extraPanelCanvasGroup", extra);
            Views.Set(panel, "extraPanelHolder", extra.transform);
            // The transcript panel is stored as a template on the panel, not placed under Extra
            // here.
            Views.Set(panel, "transcriptPanel", TranscriptPanel());
            return prefab;
        }

        /// <summary>
        /// The report's transcript: a message per part (speaker and text), in pages.
        /// </summary>
        static GameObject TranscriptPanel()
        {
            var prefab = Views.Prefab("TranscriptPanel");
            var panel = prefab.AddComponent<ReportTranscriptPanelUI>();
            var holder = Views.Object("Messages", prefab.transform);
            holder.AddComponent<CanvasGroup>();
            Views.Set(panel, "holder", holder.transform);
            // The pagination sits on the root and pages through the Messages holder.
            Views.Set(panel, "pagination", ContentSelectionPrefabs.Pagination(prefab.transform, holder.transform));
            Views.Set(panel, "backButton", Views.Button(prefab.transform, "Back", Localisation.GetText("BACK")));
            // Each transcript page stacks its messages with a VerticalLayoutGroup.
            var page = Views.Prefab("TranscriptPage");
            page.AddComponent<CanvasGroup>();
            page.AddComponent<VerticalLayoutGroup>();
            Views.Set(panel, "pagePrefab", page);
            var message = Views.Prefab("Message");
            var chat = message.AddComponent<ChatMessageUI>();
            Views.Set(chat, "speakerName", Views.Text(message.transform, "Speaker"));
            Views.Set(chat, "message", Views.Text(message.transform, "Text"));
            // The same Message template serves both user and speaker messages, so the two look
            // identical.
            Views.Set(panel, "userMessagePrefab", message);
            Views.Set(panel, "speakerMessagePrefab", message);
            return prefab;
        }

        /// <summary>
        /// WaitForGaze returns the bare sequence prefab with no child views added.
        /// </summary>
        public static GameObject WaitForGaze()
        {
            return LaunchPrefabs.Sequence<WaitForGazeSequence>("WaitForGaze");
        }
    }
}
