/*
 * Drives the on-screen controls of an LLM conversation: three buttons, icons for each action type,
 * a status line and a fading canvas group. ConfigureUI hides every icon, shows the help button
 * only if the current customisation allows it, wires the click handlers and labels the action
 * button for typing or recording. After that, outside calls update icons, button states and text.
 * Clicks only broadcast activity events. The exit click also locks all three buttons and shows the
 * termination text. Status text is localised and then filled by Mustache from the current
 * session's states.
 */
using Mibeza;
using static Mibeza.LLMConversationSequence;
using Mibeza.Utility;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LLMConversationUI : MonoBehaviour
{
    [SerializeField]
    Button helpMeButton;
    [SerializeField]
    Button actionButton;
    [SerializeField]
    Button exitButton;
    [SerializeField]
    List<ActionSetup> icons = new List<ActionSetup>();
    [SerializeField]
    TextMeshProUGUI statusText;
    [SerializeField]
    CanvasGroup canvasGroup;

    const string showLabelAnimatorTrigger = "ShowLabel";
    const string showMicrophoneAnimatorTrigger = "ShowMicrophone";
    const string updateLabelAnimatorTrigger = "UpdateLabel";
    const string ALLOW_HELP_CUSTOMISATION = "allowHelp";
    const string VOICE_ALTERNATIVE_INPUT_KEY = "voiceAlternativeInput";

    /// <summary>
    /// These are localisation keys for SetStatusText and UpdateRecordButtonText, not display text.
    /// </summary>
    public const string APICALL_WAIT = "dialog/llmConversationUI/apicall/wait";

    public const string RECORD_TRY_AGAIN = "dialog/llmConversationUI/record/tryAgain";
    public const string RECORD_INSTRUCTION = "dialog/llmConversationUI/record/instruction";
    public const string RECORD_TYPE_INSTRUCTION = "dialog/llmConversationUI/record/type/instruction";
    public const string RECORD_RECORDING = "dialog/llmConversationUI/record/recording";
    public const string RECORD_FINISHED = "dialog/llmConversationUI/record/finished";
    public const string RECORD_HELP = "dialog/llmConversationUI/record/helpRequested";
    public const string RECORD_START = "dialog/llmConversationUI/record/buttonStart";
    public const string RECORD_STOP = "dialog/llmConversationUI/record/buttonStop";
    public const string RECORD_TYPE = "dialog/llmConversationUI/record/type";
    public const string PLAYER_PLAYING = "dialog/llmConversationUI/player/playing";
    public const string PLAYER_INTRO = "dialog/llmConversationUI/player/intro";
    public const string PLAYER_TERMINATION = "dialog/llmConversationUI/player/termination";
    public const string PLAYER_EXIT = "dialog/llmConversationUI/player/exit";
    public const string TERMINATION = "dialog/llmConversationUI/termination";
    public const string INIT = "dialog/llmConversationUI/init";

    /// <summary>
    /// Configure the UI when shown
    /// </summary>
    public void ConfigureUI(string text)
    {
        foreach (ActionSetup item in icons)
        {
            item.gameObject.SetActive(false);
        }

        helpMeButton.gameObject.SetActive(CustomisationsStorage.GetCurrentCustomisationValue<bool>(ALLOW_HELP_CUSTOMISATION));
        helpMeButton.onClick.AddListener(OnHelpMeButtonClick);
        actionButton.onClick.AddListener(OnActionButtonClick);
        exitButton.onClick.AddListener(OnExitButtonClick);
        // When voice-alternative input is on, the action button gets the type label. Otherwise it
        // gets the record-start label. A missing key counts as off.
        UpdateRecordButtonText(ConfigManager.GetBool(VOICE_ALTERNATIVE_INPUT_KEY, false) ? RECORD_TYPE : RECORD_START);
        SetStatusText(text);
    }

    public void UpdateButtonStates(bool helpMe, bool action, bool exit)
    {
        helpMeButton.interactable = helpMe;
        actionButton.interactable = action;
        exitButton.interactable = exit;
    }

    public void UpdateRecordButtonText(string localisationKey)
    {
        if (actionButton != null)
        {
            // Writes into the first TextMeshProUGUI found under the action button. The true
            // argument is the allow-empty flag, in the same position LocaliseTextMeshPro passes
            // allowEmpty.
            actionButton.GetComponentInChildren<TextMeshProUGUI>().text = Localisation.GetText(localisationKey, true);
        }
    }

    public void UpdateIcon(bool state, ConversationActionType type)
    {
        ActionSetup iconSetup = icons.Find(i => i.type == type);
        // Also checks gameObject, since Unity's equality treats a destroyed object as null. An
        // entry whose object was destroyed therefore logs the warning instead of throwing.
        if (iconSetup != null && iconSetup.gameObject != null)
        {
            iconSetup.gameObject.SetActive(state);
        }
        else
        {
            Debug.LogWarning($"Icon for type {type} not found or prefab is null.");
        }
    }

    public void SetStatusText(string localisationKey)
    {
        // Placeholders in the localised string are filled from the current session's states. With
        // no session, null is passed as the state source.
        string content = Mustache.Replace(Localisation.GetText(localisationKey, true), ScenarioManager.Instance.currentSession?.GetStates());

        statusText.text = content;
    }

    public void ShowCanvas(UnityAction onComplete = null, float delay = 0f)
    {
        // Changes only the alpha, to 1 over 0.1 s after the delay, and then runs onComplete if one
        // was given. Interactivity and raycast blocking are left as they are.
        canvasGroup.DOFade(1.0f, 0.1f).SetDelay(delay).OnComplete(() =>
        {
            onComplete?.Invoke();
        });
    }

    public void HideCanvas(UnityAction onComplete = null, float delay = 0f)
    {
        // Mirrors ShowCanvas, fading alpha to 0. The buttons still receive clicks, because only
        // alpha changes.
        canvasGroup.DOFade(0f, 0.1f).SetDelay(delay).OnComplete(() =>
        {
            onComplete?.Invoke();
        });
    }

    private void OnHelpMeButtonClick()
    {
        EventsManager.Broadcast(new ActivityEvent { activity = Activity.LLMConversationHelpMeClicked });
    }

    private void OnActionButtonClick()
    {
        EventsManager.Broadcast(new ActivityEvent { activity = Activity.LLMConversationActionClicked });
    }

    private void OnExitButtonClick()
    {
        // Locks all three buttons before broadcasting, so further clicks during termination raise
        // no more events.
        UpdateButtonStates(false, false, false);
        SetStatusText(TERMINATION);
        EventsManager.Broadcast(new ActivityEvent { activity = Activity.LLMConversationTerminateClicked });
    }
}
