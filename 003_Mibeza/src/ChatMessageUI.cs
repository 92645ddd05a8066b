/*
 * Shows a speaker name and message, and replaces a blank or whitespace-only message with the
 * localised no-response text.
 */
using Mibeza;
using TMPro;
using UnityEngine;
using Mibeza.Utility;

public class ChatMessageUI : MonoBehaviour
{
    private const string EMPTY_MESSAGE = "dialog/noResponse/text";
    
    [SerializeField] TextMeshProUGUI speakerName;
    [SerializeField] TextMeshProUGUI message;

    public void SetMessage(string speakerName, string message)
    {
        this.speakerName.text = speakerName;
        this.message.text = string.IsNullOrWhiteSpace(message) ? Localisation.GetText(EMPTY_MESSAGE) : message;
    }
}
