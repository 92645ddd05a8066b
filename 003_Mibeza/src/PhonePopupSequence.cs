/*
 * Runs a phone-style popup. It first builds one button per entry in buttonIDs and keeps their
 * panel hidden. It then shows the content panel chosen by popupType and waits for its controller
 * to finish: a scripted conversation, a video or a list of node messages. After a one-second pause
 * the buttons appear, the dialog waits for a selection and hides, and the owning node exits with
 * "buttons " followed by the selected option. Any other popup type goes straight to the pause.
 */
using System.Collections;
using System.Collections.Generic;
using Mibeza;
using Mibeza.UI;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.Utility;

public class PhonePopupSequence : Sequence
{
    [Header("Set via node")]
    [ReadOnly] public PhonePopupNode.PopupType popupType;
    [ReadOnly] public string localisationID;
    [ReadOnly] public Script script;
    [ReadOnly] public string sectionToPlay;
    [ReadOnly] public Conversation conversation;
    [ReadOnly] public List<string> buttonIDs = new List<string>();
    [ReadOnly] public bool showProgressionControls;
    [ReadOnly] public List<PhonePopupNode.NodeMessages> nodeMessageList = new List<PhonePopupNode.NodeMessages>();
    [ReadOnly] public string videoCameraPositionScriptTarget;

    [Header("Set via Insepctor")]
    public DialogUI dialogUI;
    public GameObject panelsParent;
    public GameObject videoPanel;
    public GameObject conversationPanel;
    public GameObject nodeMessagesPanel;
    
    [Header("Graph Buttons Info")]
    public GameObject buttonPrefab;
    public Transform graphButtonsParent;
    
    protected override IEnumerator TimelineCR()
    {        
        SpawnButtons();

        //Handle popup
        switch (popupType)
        {
            case PhonePopupNode.PopupType.ScriptedConversation:
                yield return HandleConversation();
                break;
            case PhonePopupNode.PopupType.Video:
                yield return HandleVideoPopup();
                break;
            case PhonePopupNode.PopupType.NodeMessages:
                yield return HandleNodeMessages();
                break;
            default:
                break;
        }
        yield return new WaitForSeconds(1.0f);
        ShowGraphButtonPanel();
        yield return dialogUI.WaitForUserSelectionCR();
        yield return dialogUI.HideCR();
        // The exit string joins "buttons " and dialogUI.SelectedOption, e.g. "buttons 2" for an
        // option of 2.
        nodeOwner.OnExit("buttons " + dialogUI.SelectedOption);
    }

    IEnumerator HandleConversation()
    {
        ShowCurrentPanel(conversationPanel);
        PhonePopupMessages controller = conversationPanel.GetComponent<PhonePopupMessages>();
        controller.script = script;
        controller.sectionToPlay = sectionToPlay;
        controller.localisationID = localisationID;
        yield return controller.StartConversation();
    }

    IEnumerator HandleVideoPopup()
    {
        ShowCurrentPanel(videoPanel);
        PhonePopupVideoController controller = videoPanel.GetComponent<PhonePopupVideoController>();
        controller.scriptToPlay = script;
        controller.sectionToPlay = sectionToPlay;
        controller.showProgressionControls = showProgressionControls;
        controller.videoCameraPositionScriptTarget = videoCameraPositionScriptTarget;
        yield return controller.StartVideo();
    }

    IEnumerator HandleNodeMessages()
    {
        ShowCurrentPanel(nodeMessagesPanel);
        PhonePopupNodeMessages controller = nodeMessagesPanel.GetComponent<PhonePopupNodeMessages>();
        controller.nodeMessageList = nodeMessageList;
        yield return controller.StartConversation();
    }

    void SpawnButtons()
    {
        HideGraphButtonPanel();
        // The index is copied into a fresh local on each pass, so every click listener keeps its
        // own value (0 for the first button, 1 for the second) and not the last value of i.
        int i = -1;
        foreach (string buttonText in buttonIDs)
        {
            i++;
            int buttonIDCount = i;
            GameObject buttonObject = Instantiate(buttonPrefab, graphButtonsParent);
            // The label key is localisationID, a slash and the button ID, e.g. "X/Y" for "X" and
            // "Y".
            buttonObject.GetComponentInChildren<TMPro.TextMeshProUGUI>().text =
                Localisation.GetText(localisationID + "/" + buttonText);
            buttonObject.GetComponent<Button>().onClick.AddListener(() => { dialogUI.ButtonClicked(buttonIDCount); } );
        }
    }

    void ShowCurrentPanel(GameObject panel)
    {
        // Turns off every child of panelsParent before enabling the chosen one, so only one
        // content panel shows.
        foreach (Transform child in panelsParent.transform)
        {
            child.gameObject.SetActive(false);
        }
        panel.SetActive(true);
        dialogUI.GetComponent<UIWindow>().SetupUIElements();
    }

    void ShowGraphButtonPanel()
    {
        // Turns off every sibling of the buttons parent, itself included, then turns it back on,
        // so only the button panel remains visible there.
        foreach (Transform child in graphButtonsParent.parent)
        {
            child.gameObject.SetActive(false);
        }
        graphButtonsParent.gameObject.SetActive(true);
    }
    
    void HideGraphButtonPanel()
    {
        graphButtonsParent.gameObject.SetActive(false);
    }
}
