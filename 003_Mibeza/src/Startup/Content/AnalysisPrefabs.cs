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
            var prefab = LaunchPrefabs.Sequence<RecordingSequence>("Recording");
            var recording = prefab.GetComponent<RecordingSequence>();
            recording.recordingUI = RecordingUI(prefab.transform, "RecordingUI", out var panel);
            Views.Set(recording, "recordingControlPanel", panel);
            recording.slidesRecordingUI = RecordingUI(prefab.transform, "SlidesRecordingUI", out var slidesPanel);
            Views.Set(recording, "slidesRecordingControlPanel", slidesPanel);
            Views.Set(recording, "skipRecordingButton", Views.Button(panel.transform, "Skip", Localisation.GetText("SKIP"), panel.SkipRecording));

            // The control panel shows the countdown; the floating one is its VR placement.
            var countdown = Views.Add<CountdownUI>(prefab.transform, "FloatingCountdown", false);
            Views.Set(countdown, "countTextElement", Views.Text(countdown.transform, "Count"));
            Views.Set(countdown, "animator", countdown.gameObject.AddComponent<Animator>());
            recording.floatingCountdownUI = countdown;

            var reminders = Views.Object("Reminders", Views.Object("ReminderAnchor", prefab.transform).transform);
            reminders.AddComponent<CanvasGroup>();
            var reminderPanel = reminders.AddComponent<ReminderPanelUI>();
            var item = Views.Object("Item", reminders.transform, false);
            item.AddComponent<CanvasGroup>();
            Views.Object("Image", item.transform);
            Views.Text(item.transform, "Text");
            Views.Set(reminderPanel, "itemPrefab", item);
            Views.Set(reminderPanel, "itemHolder", Views.Object("Items", reminders.transform).transform);
            Views.Set(recording, "reminderPanel", reminderPanel);

            var init = Views.Dialog(prefab.transform, "TypeInInit", 0);
            var start = init.gameObject.AddComponent<FreeformTypeInPanelManager>();
            start.instructionText = init.transform.Find("Description").GetComponent<TextMeshProUGUI>();
            var startButton = Views.Button(init.transform, "StartTyping", "");
            Views.Set(start, "startTypingButton", startButton);
            Views.Set(start, "startTypingButtonText", startButton.GetComponentInChildren<TextMeshProUGUI>(true));
            Views.Set(recording, "typeInInitDialogUI", init);
            Views.Set(recording, "freeformTypeInPanelManager", start);

            var form = Views.Dialog(prefab.transform, "TypeIn", 0);
            var handler = form.gameObject.AddComponent<FreeformTypeInFormHandler>();
            handler.panelTitleText = form.transform.Find("Title").GetComponent<TextMeshProUGUI>();
            var field = Views.Add<TMP_InputField>(form.transform, "Answer");
            Views.Set(handler, "typeInInputField", field);
            Views.Set(handler, "placeHolderText", Views.Text(field.transform, "Placeholder"));
            Views.Set(handler, "submitButtonUI", Views.Button(form.transform, "Submit", Localisation.GetText("SUBMIT")));
            Views.Set(recording, "typeInDialogUI", form);
            Views.Set(recording, "freeformTypeInFormHandler", handler);

            Views.Set(recording, "controllerParent", prefab.transform);
            return prefab;
        }

        /// <summary>
        /// A recording dialog: the meter (status, error and time texts, VU bars) and the control
        /// panel with its instructions, start/stop toggle and countdown.
        /// </summary>
        static DialogUI RecordingUI(Transform parent, string name, out RecordingControlPanel panel)
        {
            var dialog = Views.Dialog(parent, name, 0);
            var meter = Views.Add<RecordingMeterUI>(dialog.transform, "Meter");
            Views.Set(meter, "animator", meter.gameObject.AddComponent<Animator>());
            var bars = Views.Add<VUMeterUI>(meter.transform, "VU");
            Views.Set(bars, "color", new Gradient());
            Views.Set(meter, "vuMeterUI", bars.gameObject);
            Views.Set(meter, "volumeMeter", Views.Add<Image>(meter.transform, "Level"));
            Views.Set(meter, "statusText", Views.Text(meter.transform, "Status"));
            Views.Set(meter, "errorText", Views.Text(meter.transform, "Error"));
            Views.Set(meter, "timerText", Views.Text(meter.transform, "Timer"));
            Views.Set(meter, "remainingTimeText", Views.Text(meter.transform, "Remaining"));

            panel = Views.Add<RecordingControlPanel>(dialog.transform, "ControlPanel");
            panel.recordingMeter = meter;
            panel.instructionText = Views.Text(panel.transform, "Instructions");
            var toggle = Views.Button(panel.transform, "Toggle", "");
            toggle.gameObject.AddComponent<Animator>();
            Views.Set(panel, "toggleButtonUI", toggle);
            var countdown = Views.Object("Countdown", panel.transform);
            Views.Text(countdown.transform, "Count");
            Views.Set(panel, "countdownUI", countdown);
            return dialog;
        }

        /// <summary>
        /// The Playback sequence: the optional skip popup and the no-voice popup.
        /// </summary>
        public static GameObject Playback()
        {
            var prefab = LaunchPrefabs.Sequence<PlaybackSequence>("Playback");
            var playback = prefab.GetComponent<PlaybackSequence>();
            var noVoice = Views.Dialog(prefab.transform, "NoVoiceRecorded", 2);
            Views.Texts(noVoice.transform, "dialog/noVoiceRecorded/title", "dialog/noVoiceRecorded/text", "BACK", "CONTINUE");
            playback.noVoiceRecordedPopup = noVoice;
            return prefab;
        }

        /// <summary>
        /// The AnalysisReview sequence: the review dialog (shown on awake, as its RunCR only marks
        /// it visible) with its title, description, pages of panel buttons and their pagination,
        /// continue, and the panels of word count, pitch and volume.
        /// </summary>
        public static GameObject AnalysisReview()
        {
            var prefab = LaunchPrefabs.Sequence<AnalysisReviewSequence>("AnalysisReview");
            var dialog = Views.Object("Review", prefab.transform);
            dialog.AddComponent<CanvasGroup>();
            var review = dialog.AddComponent<GenericAdvancedAnalysisUI>();
            Views.Set(review, "showOnAwake", true);
            var home = Views.Panel(dialog.transform, "HomePanel");
            review.homePanel = home.gameObject;
            review.titleText = Views.Text(home.transform, "Title");
            review.descriptionText = Views.Text(home.transform, "Description");
            review.pagesHolder = Views.Object("Pages", home.transform).transform;
            review.pagination = ContentSelectionPrefabs.Pagination(home.transform, review.pagesHolder);
            Views.Button(home.transform, "Continue", Localisation.GetText("CONTINUE"), review.AssignContinueState);
            review.panelsHolder = Views.Object("Panels", dialog.transform).transform;
            review.gradeColors = new Color[6];
            review.gradeChipFillLengths = new Vector2[6];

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
            analysisButton.buttonBG = button.GetComponent<Image>();
            analysisButton.title = Views.Text(button.transform, "Text");
            analysisButton.overallScoreText = Views.Text(button.transform, "Grade");
            analysisButton.statsText = Views.Text(button.transform, "Statistic");
            analysisButton.gradeChip = Views.Add<Image>(button.transform, "Chip");
            analysisButton.gradeChipFill = Views.Add<Image>(analysisButton.gradeChip.transform, "Fill");
            analysisButton.busyOverlay = Views.Object("Busy", button.transform, false);
            review.buttonPrefab = button;

            review.panelPrefabs = new[]
            {
                ResultPanel<WordCountPanelUI>("WordCountPanel", "statisticsText"),
                ResultPanel<PitchIntonationPanelUI>("PitchPanel", "scoreText"),
                ResultPanel<MicrophoneVolumeAveragePanelUI>("VolumePanel", "scoreText"),
            };
            return prefab;
        }

        /// <summary>
        /// A result panel: its title, statistic (or score) text, description and back button.
        /// </summary>
        static GameObject ResultPanel<T>(string name, string statisticField) where T : Component
        {
            var prefab = Views.Prefab(name);
            prefab.AddComponent<CanvasGroup>();
            var panel = prefab.AddComponent<T>();
            Views.Set(panel, "titleText", Views.Text(prefab.transform, "Title"));
            Views.Set(panel, statisticField, Views.Text(prefab.transform, "Statistic"));
            Views.Set(panel, "descriptionText", Views.Text(prefab.transform, "Description"));
            Views.Set(panel, "backButton", Views.Button(prefab.transform, "Back", ""));
            return prefab;
        }

        public static GameObject WaitForGaze()
        {
            return LaunchPrefabs.Sequence<WaitForGazeSequence>("WaitForGaze");
        }
    }
}
