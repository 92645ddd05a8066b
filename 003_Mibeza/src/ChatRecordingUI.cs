/*
 * Drives the chat recording panel from the ChatController's state. SetState sets button
 * interactivity, button captions and animator triggers. Animation events, through
 * LabelsAnimationEvents, call back into UpdateLabelText, which reads the controller's current
 * state to fill the status label. Awake finds the ChatController and wires both buttons. The
 * record button toggles recording commands, and the finish button broadcasts an ending activity
 * and sets a session flag. All text is localised first and then filled from the session states.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Mibeza;
using Mibeza.UI;
using Mibeza.Utility;
using System;

// This script handles the chat recording UI.
public class ChatRecordingUI : MonoBehaviour
{
    [SerializeField] private DialogUI dialogUI;
    [SerializeField] private Animator controllerAnimator;
    [SerializeField] private RecordingMeterUI recordingMeterUI;
    [SerializeField] private TextMeshProUGUI statusLabel;

    [Header("Buttons")]
    [SerializeField] private Button recordChatButton;
    [SerializeField] private Button finishChatButton;

    /// <summary>
    /// Localisation IDs for the status label, one per chat state that UpdateLabelText handles.
    /// </summary>
    [Header("Localisations")]
    [SerializeField] private string defaultIloc;
    [SerializeField] private string recordIloc;
    [SerializeField] private string recordingIloc;
    [SerializeField] private string thinkingIloc;
    [SerializeField] private string speakingIloc;
    [SerializeField] private string finishingIloc;

    /// <summary>
    /// Localisation IDs for the record button caption (speak or stop) and for the finish button
    /// caption.
    /// </summary>
    [Space(15)]
    [SerializeField] private string speakButtonIloc;
    [SerializeField] private string stopButtonIloc;
    [SerializeField] private string finishButtonIloc;

    /// <summary>
    /// Found in Awake. UpdateLabelText and RecordButtonClick read its current state, so both rely
    /// on Awake having run.
    /// </summary>
    private ChatController chatController;

    /// <summary>
    /// These names must match trigger parameters on controllerAnimator's controller, or SetTrigger
    /// has no effect.
    /// </summary>
    private const string showLabelAnimatorTrigger = "ShowLabel";
    private const string showMicrophoneAnimatorTrigger = "ShowMicrophone";
    private const string updateLabelAnimatorTrigger = "UpdateLabel";

    /// <summary>
    /// previousChatState picks the trigger. Coming from Recording fires ShowLabel, because
    /// Recording had fired ShowMicrophone. Any other origin fires UpdateLabel. When omitted it
    /// defaults to Default.
    /// </summary>
    public void SetState(ChatState chatState, ChatState previousChatState = ChatState.Default)
    {
        switch (chatState)
        {
            case ChatState.Default:
                // Show is skipped if the dialog is already visible. Both buttons stay disabled
                // until a Record state enables them.
                if (!dialogUI.Visible)
                {
                    dialogUI.Show();
                }

                recordChatButton.interactable = false;
                finishChatButton.interactable = false;

                SetText(speakButtonIloc, recordChatButton.GetComponentInChildren<TextMeshProUGUI>());
                SetText(finishButtonIloc, finishChatButton.GetComponentInChildren<TextMeshProUGUI>());

                break;
            case ChatState.Record:
                recordChatButton.interactable = true;
                finishChatButton.interactable = true;

                SetText(speakButtonIloc, recordChatButton.GetComponentInChildren<TextMeshProUGUI>());

                // Example: Recording → Record after the user stops fires ShowLabel, while Default
                // → Record fires UpdateLabel.
                if (previousChatState == ChatState.Recording)
                {
                    controllerAnimator.SetTrigger(showLabelAnimatorTrigger);
                }
                else
                {
                    controllerAnimator.SetTrigger(updateLabelAnimatorTrigger);
                }

                break;
            case ChatState.Recording:
                recordChatButton.interactable = true;
                finishChatButton.interactable = true;

                // While recording, the record button shows the stop caption, and clicking it sends
                // RecordingStop.
                SetText(stopButtonIloc, recordChatButton.GetComponentInChildren<TextMeshProUGUI>());

                controllerAnimator.SetTrigger(showMicrophoneAnimatorTrigger);
                break;
            case ChatState.Thinking:
                SetText(speakButtonIloc, recordChatButton.GetComponentInChildren<TextMeshProUGUI>());

                // Only finishing is possible in this state; the record button stays disabled.
                recordChatButton.interactable = false;
                finishChatButton.interactable = true;

                if (previousChatState == ChatState.Recording)
                {
                    controllerAnimator.SetTrigger(showLabelAnimatorTrigger);
                }
                else
                {
                    controllerAnimator.SetTrigger(updateLabelAnimatorTrigger);
                }
                break;
            case ChatState.Speaking:
                SetText(speakButtonIloc, recordChatButton.GetComponentInChildren<TextMeshProUGUI>());

                recordChatButton.interactable = false;
                finishChatButton.interactable = true;

                if (previousChatState == ChatState.Recording)
                {
                    controllerAnimator.SetTrigger(showLabelAnimatorTrigger);
                }
                else
                {
                    controllerAnimator.SetTrigger(updateLabelAnimatorTrigger);
                }
                break;
            case ChatState.Finishing:
                SetText(speakButtonIloc, recordChatButton.GetComponentInChildren<TextMeshProUGUI>());

                recordChatButton.interactable = false;
                finishChatButton.interactable = false;

                // Unlike Thinking and Speaking, this case also treats Record as a recorder state,
                // so it fires ShowLabel and sends the skip command.
                if (previousChatState == ChatState.Recording || previousChatState == ChatState.Record)
                {
                    controllerAnimator.SetTrigger(showLabelAnimatorTrigger);

                    // If we are in the middle of recording speech to text, and the user presses the end button, we stop the recording. This happens for example if the user don't stop the recording and tries to end the chat straight away.
                    CommandsCentre.InvokeCommand(Command.RecordingSkip);
                }
                else
                {
                    controllerAnimator.SetTrigger(updateLabelAnimatorTrigger);
                }
                break;
            case ChatState.Typing:
                // Typing only hides the dialog; buttons and captions are left as they were.
                dialogUI.Hide();
                break;
        }
    }

    /// <summary>
    /// Called from an animation event after a trigger. Default and Typing have no case, so the
    /// label keeps its previous text.
    /// </summary>
    public void UpdateLabelText()
    {
        switch (chatController.CurrentChatState)
        {
            case ChatState.Record:
                SetText(recordIloc, statusLabel);
                break;
            case ChatState.Recording:
                SetText(recordingIloc, statusLabel);
                break;
            case ChatState.Thinking:
                SetText(thinkingIloc, statusLabel);
                break;
            case ChatState.Speaking:
                SetText(speakingIloc, statusLabel);
                break;
            case ChatState.Finishing:
                SetText(finishingIloc, statusLabel);
                break;
        }
    }

    /// <summary>
    /// Looks up the localised string, then fills its templates from the current session states, so
    /// captions can include session values.
    /// </summary>
    private void SetText(string localisationId, TextMeshProUGUI textField)
    {
        string localisationString = Localisation.GetText(localisationId);
        textField.text = Mustache.Replace(localisationString, ScenarioManager.Instance.currentSession.GetStates());
    }

    /// <summary>
    /// Sets USER_REQUESTED_FINISH to the string "true". The null-conditional skips the flag when no
    /// ScenarioManager instance exists.
    /// </summary>
    private void FinishButtonClick()
    {
        EventsManager.Broadcast(new ActivityEvent() { activity = Activity.Ending });

        // An LLM node might be listening to this state when it's transitioning and will then take the branch that leads to the End node
        ScenarioManager.Instance?.currentSession.SetState("USER_REQUESTED_FINISH", true.ToString().ToLower());
    }

    /// <summary>
    /// Toggles recording based on the current state. In any other state a click does nothing, and
    /// SetState keeps the button disabled there anyway.
    /// </summary>
    private void RecordButtonClick()
    {
        switch (chatController.CurrentChatState)
        {
            case ChatState.Record:
                CommandsCentre.InvokeCommand(Command.RecordingStart);
                break;
            case ChatState.Recording:
                CommandsCentre.InvokeCommand(Command.RecordingStop);
                break;
        }
    }

    /// <summary>
    /// Takes the first active ChatController in the scene and hooks both buttons once.
    /// dialogUI.ShowCR runs at startup.
    /// </summary>
    private void Awake()
    {
        chatController = FindObjectOfType<ChatController>();

        recordChatButton.onClick.AddListener(RecordButtonClick);
        finishChatButton.onClick.AddListener(FinishButtonClick);

        dialogUI.ShowCR();
    }
}
