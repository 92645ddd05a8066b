/*
 * Collects a free-text questionnaire answer. The user can type it, through the on-screen VR
 * keyboard in VR or the input field otherwise, or dictate it through the Azure speech recognition
 * singleton. Start wires everything up through Setup, fills the header and sizes the dialog; the
 * submit button hands the trimmed text to data.RaiseContinueEvent once the dialog has hidden. The
 * isDictating flag is shared by the say-it toggle, by the per-frame Update that drives the volume
 * meter and rechecks whether dictation is allowed, and by the recognition callbacks that splice
 * partial and final results into the input field. Every text change reruns the character counter
 * and the submit check.
 */
using System;
using DG.Tweening;
using Microsoft.CognitiveServices.Speech;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Mibeza;
using Mibeza.Activities;
using Mibeza.Utility;

public class QuestionnaireFreeformDialogUI : EvaluationDialog
{
    #region INSPECTOR

    [ReadOnly] public QuestionnaireFreeformData data;

    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private TMP_Text questionCounter;
    [SerializeField] private Button button;

    [SerializeField] private Button sayItButton;

    [SerializeField] private Button typeItButton;
    [SerializeField] private TMP_Text sayItButtonText;
    [SerializeField] private TMP_Text typeItButtonText;
    [SerializeField] private Animator sayItButtonAnimator;
    [SerializeField] private FreeformTypeInFormHandler freeformTypeInFormHandler;
    [SerializeField] private TMP_InputField typeInTextInputField;
    [SerializeField] private TMP_Text typeInText;
    [SerializeField] private TMP_Text charactersLeftText;
    /// <summary>
    /// Passed to the characters counter as the answer limit; CanSubmit blocks submission once the
    /// counter reports no characters left.
    /// </summary>
    [SerializeField] private int maxAnswerLength = 1000;

    [SerializeField] private VRKeyboard vrKeyboard;
    [SerializeField] private GameObject micDisabled;

    [FormerlySerializedAs("circularVU")]
    [SerializeField] private Image volumeMeter;
    /// <summary>
    /// Must carry a component implementing IVUMeter; if none is found, SetUpVuMeter logs an error
    /// and UpdateVolumeLevel skips the meter through its null-conditional call.
    /// </summary>
    [Tooltip("Requires interface IVUMeter")]
    [SerializeField] private GameObject vuMeterUI;
    
    /// <summary>
    /// Divisor for the raw peak microphone level: with 20, a peak of 10 gives a meter level of 0.5,
    /// and peaks of 20 or more reach the cap of 1.
    /// </summary>
    [SerializeField] private float sensitivity = 20.0f;
    /// <summary>
    /// Fall rate of the meter in level units per second: a louder reading jumps up at once, but a
    /// quieter one is approached at this rate, so 2 empties a full meter in half a second.
    /// </summary>
    [SerializeField] private float smoothness = 2.0f;

    [SerializeField] private bool disableWhenSpeechRecognitionNotOk = true;
    #endregion

    #region ATTRIBUTES

    private int charactersLeft;
    private string charactersLeftIntro;
    private TextFieldCharactersCounter textFieldCharactersCounter;
    private AzureSpeechRecognitionManager speechRecognitionManager;
    private bool isDictating; //dictation active
    private bool isTyping; //keyboard active
    private IVUMeter vuMeter;
    private float volumeLevel;
    /// <summary>
    /// Text of the latest partial recognition result, which currently sits at the end of the input
    /// field; the next partial or final result removes exactly this many characters before
    /// appending its own text.
    /// </summary>
    private string lastInterimResult = "";

    private const string FEEDBACK_DEFAULT_TITLE = "dialog/questionnaire/freeform/default";
    private const string FEEDBACK_EMPTY_WARNING = "dialog/questionnaire/freeform/emptyWarning";
    private const string FEEDBACK_INVALID_INPUT = "dialog/questionnaire/freeform/invalidInput";
    private const string FEEDBACK_PLACEHOLDER_TEXT = "dialog/questionnaire/freeform/placeHolderText";
    private const string FEEDBACK_INVALID_INPUT_TITLE = "dialog/questionnaire/freeform/invalidInput/title";
    private const string FEEDBACK_INVALID_INPUT_DESCRIPTION = "dialog/questionnaire/freeform/invalidInput/description";

    private const string SAY_IT_BUTTON_START_ILOC = "dialog/questionnaire/freeform/sayItButton/start";
    private const string SAY_IT_BUTTON_STOP_ILOC = "dialog/questionnaire/freeform/sayItButton/stop";

    private const string CHARACTERS_LEFT_INTRO_ILOC = "dialog/questionnaire/freeform/charactersLeft";
    private const string CHARACTERS_LEFT_TOO_LONG_ILOC = "dialog/questionnaire/freeform/charactersLeft/tooLong";
    private const string CANNOT_DICTATE_ILOC= "dialog/questionnaire/freeform/cannotDictate";
    
    /// <summary>
    /// Trigger names sent to the say-it button's Animator; they must match triggers defined in its
    /// controller.
    /// </summary>
    private const string NORMAL_TRIGGER = "Normal";
    private const string SELECTED_TRIGGER = "Selected";
    private const string DISABLED_TRIGGER = "Disabled";

    #endregion
    #region METHODS

    #region Show/Hide

    public override void Show(Action onComplete = null)
    {
        base.Show(onComplete);
    }

    public override void Hide(Action onComplete = null)
    {
        base.Hide(onComplete);
    }

    #endregion

    #region Unity Lifecycle Calls

    private void Start()
    {
        //set up speech recognition
        Setup();
                
        //set the data
        PopulateHeader(data);

        //calculate the correct scale of the dialog based on the parent
        Resize(data.parent.GetComponent<RectTransform>(), this.GetComponent<RectTransform>());
        
        // The handler acts only when the form handler reports Submitted, and only on an answer
        // that is not blank after trimming; otherwise the click does nothing.
        button.onClick.AddListener(() =>
        {
            if (freeformTypeInFormHandler.Submitted)
            {
                var valueToSend = freeformTypeInFormHandler.GetText();
                valueToSend = valueToSend.Trim();
                // Validate that there is an actual answer and not just whitespace.
                if (valueToSend != string.Empty)
                {
                    // Dictation stops before hiding, which also unsubscribes the recognition
                    // handlers, so no late result can change the field after the answer is taken.
                    StopDictation();
                    Hide(() =>
                    {
                        // Raised in the hide callback, so the continue event fires only after the
                        // hide completes.
                        data.RaiseContinueEvent(data.id, valueToSend);
                    });
                }
            }
        });
    }

    /// <summary>
    /// Order matters here. The submit button starts disabled and the counter then sets it from the
    /// empty field. SetUpDictation refreshes the mic UI before it fetches the speech manager, which
    /// StopDictation tolerates through its null check.
    /// </summary>
    private void Setup()
    {
        SetUpVuMeter();
        
        button.interactable = false;
        SetUpCharactersLeftCounting();
            
        SetUpDictation();
            
        SetupFreeformTypeInHandler();

        SetUpTypeButton();
    }

    private void SetUpVuMeter()
    {
        vuMeter = vuMeterUI.GetComponent<IVUMeter>();
        if (vuMeter == null)
        {
            Debug.LogError("VUMeter requires an interface IVUMeter");
        }
    }


    private void SetUpTypeButton()
    {
        typeInTextInputField.characterValidation = TMP_InputField.CharacterValidation.None;
        // Each click toggles the keyboard state and always ends dictation, so typing and dictating
        // never run together; the field is focused in either case.
        typeItButton.onClick.AddListener(() =>
        {
            UpdateTypeInButtonAndVrKeyboard();
            StopDictation();
            isDictating = false;
            typeInTextInputField.Select();
            if (!AppSettings.Features.VR)
            {
                // Outside VR the caret is moved past the existing text, so typing continues after
                // any dictated words.
                AppendCaretToEnd();
            }
        });
    }
    
    /// <summary>
    /// isTyping flips on every call, including outside VR where only the flag changes; in VR the
    /// flag decides whether the keyboard opens bound to the input field or closes.
    /// </summary>
    private void UpdateTypeInButtonAndVrKeyboard()
    {
        if (isTyping)
        {
            // close keyboard
            if (AppSettings.Features.VR)
            {
                vrKeyboard.Close();
            }
        }
        else
        {
            // open keyboard
            if (AppSettings.Features.VR)
            {
                vrKeyboard.Open(typeInTextInputField);
            }
        }
        
        isTyping = !isTyping;
    }

    private void AppendCaretToEnd()
    {
        // Both the visual caret and the string index are moved to the end, so the next insert
        // lands after all existing text.
        typeInTextInputField.caretPosition = typeInTextInputField.text.Length;
        typeInTextInputField.stringPosition = typeInTextInputField.text.Length;
    }


    private void SetUpCharactersLeftCounting()
    {
        var charactersLeftIntro = Localisation.GetText(CHARACTERS_LEFT_INTRO_ILOC);
        var charactersLeftTooLong = Localisation.GetText(CHARACTERS_LEFT_TOO_LONG_ILOC);
        // The counter is built with the form handler's default and warning colours, so the handler
        // must already be assigned when Start runs.
        textFieldCharactersCounter = new TextFieldCharactersCounter(typeInText,
            maxAnswerLength,
            charactersLeftText,
            charactersLeftIntro,
            charactersLeftTooLong,
            freeformTypeInFormHandler.DefaultMessageColour,
            freeformTypeInFormHandler.WarningMessageColour);

        textFieldCharactersCounter.DisplayCharactersLeftMessage();
        //Set buttons interactable state to default value as the content is empty - can progress from Default class having obligatory field flagging enough for context.
        button.interactable = CanSubmit();

        // Runs on every change to the field's text, including text written by the dictation
        // callbacks, so the counter and the submit state follow both input paths.
        typeInTextInputField.onValueChanged.AddListener(delegate(string newText)
        {
            textFieldCharactersCounter.DisplayCharactersLeftMessage();
            button.interactable = CanSubmit();

        });
    }

    /// <summary>
    /// Submission needs a non-empty field and at least one character left on the counter.
    /// Whitespace-only text passes here and is rejected later by the trim in the submit handler.
    /// </summary>
    private bool CanSubmit()
    {
        return textFieldCharactersCounter.GetCharactersLeft() > 0 && !string.IsNullOrEmpty(typeInTextInputField.text);
    }

    private void SetupFreeformTypeInHandler()
    {            
        freeformTypeInFormHandler.SetUpFreeformValidationFeedback(
            FEEDBACK_DEFAULT_TITLE, 
            FEEDBACK_EMPTY_WARNING,
            FEEDBACK_INVALID_INPUT, 
            FEEDBACK_PLACEHOLDER_TEXT,
            FEEDBACK_INVALID_INPUT_TITLE, 
            FEEDBACK_INVALID_INPUT_DESCRIPTION);
        
        freeformTypeInFormHandler.Setup();
    }

    /// <summary>
    /// Fires the named trigger on the say-it Animator; callers pass one of the trigger constants.
    /// </summary>
    public void SetSayItButtonState(string newButtonState)
    {
        sayItButtonAnimator.SetTrigger(newButtonState);
    }

    #endregion

    #region SPEECH RECOGNITION

    private void SetUpDictation()
    {
        UpdateDictatingUI();
        
        speechRecognitionManager = AzureSpeechRecognitionManager.Instance;
        
        sayItButton.onClick.AddListener(ToggleDictation);
    }
    
    /// <summary>
    /// isDictating chooses the branch, so the button alternates between start and stop;
    /// StartDictation can still leave dictation off when it is unavailable.
    /// </summary>
    private void ToggleDictation()
    {
        if (isDictating)
        {
            StopDictation();
        }
        else
        {
            StartDictation();
        }
    }

    /// <summary>
    /// Runs before Start, so the UI refresh here happens while speechRecognitionManager is still
    /// null. The Animator is taken from the button itself, replacing any inspector value.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        sayItButtonAnimator = sayItButton.GetComponent<Animator>();

        // The meter level is reset so a re-enabled dialog does not show a stale reading.
        volumeLevel = 0;
        UpdateDictatingUI();
    }

    /// <summary>
    /// Unsubscribing keeps the shared speech manager from calling into a destroyed dialog;
    /// listening is stopped only if this dialog is still dictating.
    /// </summary>
    private void OnDestroy()
    {
        if (speechRecognitionManager != null)
        {
            if (isDictating)
            {
                speechRecognitionManager.StopListening();
            }
            speechRecognitionManager.onInterimResultReceived -= UpdateDictationText;
            speechRecognitionManager.onFinalResultReceived -= FinaliseDictationText;
        }
        isDictating = false;
    }

    /// <summary>
    /// Availability is rechecked every frame, so losing mic permission or internet during dictation
    /// stops it on the next frame and disables the button.
    /// </summary>
    private void Update()
    {
        if (isDictating)
        {
            UpdateVolumeLevel();
        }

        UpdateDictatingUI();
    }

    private void UpdateVolumeLevel()
    {
        var micLevel = BSMicrophone.Instance.PeakMicLevel / sensitivity;
        if (micLevel > volumeLevel)
        {                
            volumeLevel = Mathf.Min(micLevel, 1);
        }
        else
        {
            // Example: at level 0.8 in silence, smoothness 2 at 60 fps lowers the level by about
            // 0.033 per frame.
            volumeLevel = Mathf.MoveTowards(volumeLevel, micLevel, smoothness * Time.deltaTime);
        }
        
        if (volumeMeter)
        {
            volumeMeter.fillAmount = volumeLevel;
        }
        
        vuMeter?.SetLevel(volumeLevel);
    }

    /// <summary>
    /// Picks the button trigger from availability and isDictating, then mirrors availability into
    /// the button's interactable state and the mic-disabled indicator.
    /// </summary>
    private void UpdateDictatingUI()
    {
        var canDictate = CanDictate();
        
        if (canDictate)
        {
            if (isDictating)
            {
                SetSayItButtonState(SELECTED_TRIGGER);
            }
            else
            {
                SetSayItButtonState(NORMAL_TRIGGER);
            }
        }
        else
        {
            // Stopping here also removes the recognition handlers, so no result arrives once
            // dictation is unavailable.
            StopDictation();
            SetSayItButtonState(DISABLED_TRIGGER);
        }
        
        sayItButton.interactable = canDictate;
        micDisabled.SetActive(!canDictate);
    }

    /// <summary>
    /// Besides returning the result, this updates the form's panel title. It shows a warning while
    /// dictation is blocked, and it restores the default title only when the current title is
    /// exactly that warning, so other titles are left alone.
    /// </summary>
    private bool CanDictate()
    {
        // Dictation is blocked by any one of these: no microphone authorisation, the
        // voiceAlternativeInput config flag set, a microphone access error, or the Internet
        // feature off.
        if (!Application.HasUserAuthorization(UserAuthorization.Microphone) ||
            ConfigManager.GetBool("voiceAlternativeInput") ||
            BSMicrophone.Instance.HasMicrophoneAccessError() ||
            !AppSettings.Features.Internet)
        {
            freeformTypeInFormHandler.SetPanelTitleTextToWarning(Localisation.GetText(CANNOT_DICTATE_ILOC));
        }
        else
        {
            if (freeformTypeInFormHandler.panelTitleText.text == Localisation.GetText(CANNOT_DICTATE_ILOC))
            {
                freeformTypeInFormHandler.SetPanelTitleText(Localisation.GetText(FEEDBACK_DEFAULT_TITLE));
            }
        }

        return Application.HasUserAuthorization(UserAuthorization.Microphone) &&
            ConfigManager.GetBool("voiceAlternativeInput") == false &&
            BSMicrophone.Instance.HasMicrophoneAccessError() == false &&
            AppSettings.Features.Internet;
    }

    public void StartDictation()
    {
        if (!CanDictate())
        {
            isDictating = false;
            return;
        }
        
        // Returning while the manager is already listening keeps the result handlers from being
        // added a second time.
        if (speechRecognitionManager.State == AzureSpeechRecognitionManager.ListeningState.Listening)
        {
            return;
        }
        
        SetSayItButtonState(SELECTED_TRIGGER);
        sayItButtonText.text = Localisation.GetText(SAY_IT_BUTTON_STOP_ILOC);
        speechRecognitionManager.StartListening();   
        isDictating = true; //turn on dictate mode  
        
        // The handlers are added after StartListening, and every StopDictation removes them again,
        // so each start pairs with one stop.
        speechRecognitionManager.onInterimResultReceived += UpdateDictationText;
        speechRecognitionManager.onFinalResultReceived += FinaliseDictationText;
    }

    /// <summary>
    /// Can be called when not dictating: it resets state, restores the start label and removes the
    /// handlers. In C#, removing a handler that was never added has no effect.
    /// </summary>
    public void StopDictation()
    {
        isDictating = false; //turn off dictate mode  
        // Clearing the partial marker keeps a later result from deleting text that belonged to a
        // partial result of the stopped session.
        lastInterimResult = "";

        if (CanDictate())
        {
            SetSayItButtonState(NORMAL_TRIGGER);
        }
        else
        {
            SetSayItButtonState(DISABLED_TRIGGER);
        }
        
        sayItButtonText.text = Localisation.GetText(SAY_IT_BUTTON_START_ILOC);

        if (speechRecognitionManager != null)
        {
            speechRecognitionManager.StopListening();
            speechRecognitionManager.onInterimResultReceived -= UpdateDictationText;
            speechRecognitionManager.onFinalResultReceived -= FinaliseDictationText;
        }
    }

    /// <summary>
    /// Partial results replace one another at the end of the field. With text "Hi " and last
    /// partial "hel", a new partial "hello" strips three characters back to "Hi " and appends
    /// itself, giving "Hi hello".
    /// </summary>
    private void UpdateDictationText(SpeechRecognitionResult result)
    {
        // Empty partial results are ignored, so the previous partial stays in place.
        if (string.IsNullOrEmpty(result.Text))
        {
            return;
        }
        
        if (!string.IsNullOrEmpty(lastInterimResult))
        {
            typeInTextInputField.text = typeInTextInputField.text.Substring(0, typeInTextInputField.text.Length - lastInterimResult.Length);
        }
        
        typeInTextInputField.text += result.Text;
        lastInterimResult = result.Text;
        AppendCaretToEnd();
    }

    /// <summary>
    /// A final result replaces the pending partial as above, then adds a trailing space and clears
    /// the marker. The next utterance therefore starts as a new word, and the final text is never
    /// stripped. For example, "Hi hello" with partial "hello" and final "Hello." becomes "Hi Hello.
    /// ".
    /// </summary>
    private void FinaliseDictationText(SpeechRecognitionResult result)
    {
        if (string.IsNullOrEmpty(result.Text))
        {
            return;
        }
        
        if (!string.IsNullOrEmpty(lastInterimResult))
        {
            typeInTextInputField.text = typeInTextInputField.text.Substring(0, typeInTextInputField.text.Length - lastInterimResult.Length);
        }
        
        var formattedText = result.Text;
        if (result.Text.Contains("&"))
        {
            // Ampersands are spelled out, so "salt & pepper" is written as "salt and pepper".
            formattedText = result.Text.Replace("&", "and");
        }
        typeInTextInputField.text += formattedText + " ";
        lastInterimResult = "";
        AppendCaretToEnd();
    }

    #endregion

    #region Data related

    /// <summary>
    /// Fills the header through the base class overload, using this dialog's title, description and
    /// counter fields.
    /// </summary>
    private void PopulateHeader(EvaluationData data)
    {
        PopulateHeader(titleText, descriptionText, questionCounter, data);
    }

    #endregion

    /// <summary>
    /// The as cast leaves data null for any other ActivityData type, and Start dereferences it, so
    /// this must receive a QuestionnaireFreeformData before Start runs.
    /// </summary>
    public override void SetData(ActivityData _data)
    {
        data = _data as QuestionnaireFreeformData;
    }

    #endregion
}
