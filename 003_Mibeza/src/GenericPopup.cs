/*
 * Configures a popup sequence, instantiated from a prefab, when the node is entered. The main
 * translation ID and, if enabled, each per-component ID are passed through
 * StateManagement.GetStateString before being handed over. Button, image, timeout and click
 * settings are copied onto the sequence. A GPTimeout on the instance, if present, also receives
 * the timeout duration when timeouts are on.
 */
using System.Collections.Generic;
using UnityEngine;
using Mibeza;
using Mibeza.Voice;
using TMPro;
using XNode;
using Mibeza.Audio;
using UnityEngine.Serialization;


[CreateNodeMenu("Common/Generic Popup"), NodeWidth(300), NodeTint("#007C6A")]
public class GenericPopup : StepNode
{
    public GameObject prefab;

    [FormerlySerializedAs("localisationID")] public string translationID;
    public bool textComponentSpecificTranslation;
    public List<string> specificTranslationID;

    [Tooltip("Device specific suffix after translation id. E.g. /vr, /mobile")]
    public bool deviceSpecificText;

    public bool useTimeout;
    public int timeoutDuration;

    public bool clickToContinue;
    public bool allowSkip;

    public bool showOnce;
    public Sprite[] images;

    [Tooltip("Button text = translationID + button[n]")]
    public List<string> buttons;

    /// <summary>
    /// The same list object is handed to every sequence this node creates, so its contents carry
    /// over to the next popup unless it is cleared on entry.
    /// </summary>
    private List<string> buttonPressedIDs;

    [Tooltip("Will default to exit node if false")]
    public bool hasButtons;

    [Input]
    public Empty reentry;

    private bool briefViewed;

    /// <summary>
    /// Starts buttons and buttonPressedIDs as empty lists, so OnEnter can pass and clear them.
    /// </summary>
    public GenericPopup()
    {
        buttons = new();
        buttonPressedIDs = new();
    }

    public override void OnEnter()
    {
        base.OnEnter();

        // With showOnce set, a node whose briefViewed flag is set leaves through exit at once and
        // creates no popup.
        if (showOnce && briefViewed)
        {
            OnExit("exit");
            return;
        }

        // The pressed list is emptied only for a fresh entry; arriving through the reentry port
        // keeps the earlier presses.
        if (inputPortName == "enter")
            buttonPressedIDs.Clear();
        
        GenericPopupSequence seq = InstantiatePrefabObj<GenericPopupSequence>(prefab);
        seq.localisationID = StateManagement.GetStateString(translationID);
        seq.textComponentSpecificTranslation = textComponentSpecificTranslation;
        seq.clickToContinue = clickToContinue;

        if (textComponentSpecificTranslation)
        {
            var specificID = new List<string>();
            // IDs are resolved in list order, so each resolved entry keeps the position of its
            // source entry.
            for (var i = 0; i < specificTranslationID.Count; i++)
            {
                specificID.Add(StateManagement.GetStateString(specificTranslationID[i]));
            }
            seq.specificTranslationsID = new List<string>(specificID);
        }
        else
        {
            seq.specificTranslationsID = new List<string>();
        }

        seq.deviceSpecificText = deviceSpecificText;
        seq.images = images;
        seq.buttonIDs = buttons;
        seq.buttonPressedIDs = buttonPressedIDs;
        seq.timeoutDuration = timeoutDuration;
        seq.useTimeout = useTimeout;

        // The timeout duration is written to the sequence and, when the component exists, to
        // GPTimeout as well.
        if (useTimeout)
        {
            var timeout = seq.GetComponent<GPTimeout>();
            if (timeout != null)
            {
                timeout.popupDuration = timeoutDuration;
            }
        }
    }
}
