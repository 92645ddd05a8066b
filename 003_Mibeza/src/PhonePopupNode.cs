/*
 * Shows a phone-style popup by creating the PhonePopup sequence from the bank and copying every
 * setting onto it. popupType tells the sequence which kind of content to present: the obsolete
 * scripted conversation, a video, or the list of node messages. LocalisationID and buttons feed
 * the popup's buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using Mibeza;
using XNode;


[CreateNodeMenu("Common/Phone Popup"), NodeWidth(500), NodeTint("#00493F")]
public class PhonePopupNode : StepNode
{
    /// <summary>
    /// One message in the NodeMessages list. messageiLocID is a base key that needs /text and
    /// /characterName entries, and the typing-indicator settings are shown by default.
    /// </summary>
    [System.Serializable]
    public class NodeMessages
    {
        [Tooltip("Localisation IDs needed are: /text /characterName")]
        public string messageiLocID;

        public float delay;
        public bool isUserMessage;
        
        [Tooltip("Character name in the scenario to show the image of the character. Use User to show the user image")]
        public string characterNameForImage;

        public bool showTypingMessage = true;
        public float typingMessageDelay = 1;
        public float typingMessageLength = 1;
    }

    public enum PopupType
    {
        [System.Obsolete("Please use Node Messages instead")]
        ScriptedConversation,
        Video,
        NodeMessages
    }

    public PopupType popupType;

    [Tooltip("Used for buttons")]
    public string LocalisationID;

    [Header("New Scripted Conversation")]
    public List<NodeMessages> nodeMessageList;

    public Script script;
    public string sectionToPlay;

    public List<string> buttons;

    public bool showProgressionControls;
    
    public string videoCameraPositionScriptTarget;

    /// <summary>
    /// New nodes default to NodeMessages with empty message and button lists, so the obsolete type
    /// is never the default.
    /// </summary>
    public PhonePopupNode()
    {
        popupType = PopupType.NodeMessages;
        nodeMessageList = new List<NodeMessages>();
        buttons = new List<string>();
    }


    public override void OnEnter()
    {
        base.OnEnter();

        var popupSequence = InstantiateSequenceFromBank<PhonePopupSequence>("PhonePopup");

        popupSequence.popupType = popupType;
        popupSequence.localisationID = LocalisationID;
        popupSequence.script = script;
        popupSequence.sectionToPlay = sectionToPlay;
        // The lists are passed by reference, so the sequence works on this node's own list
        // objects.
        popupSequence.buttonIDs = buttons;
        popupSequence.nodeMessageList = nodeMessageList;
        popupSequence.showProgressionControls = showProgressionControls;
        popupSequence.videoCameraPositionScriptTarget = videoCameraPositionScriptTarget;
    }
}
