/*
 * At start, writes QuestCopy into the text component. CardboardCopy stays an editable field that
 * Start does not read.
 */
using UnityEngine;
using Mibeza;
using TMPro;

public class PlatformSpecificText : MonoBehaviour
{
    [SerializeField]
    private TMP_Text TextComponent;

    [TextArea(5,5)]
    public string QuestCopy;
    [TextArea(5, 5)]
    public string CardboardCopy;

    void Start()
    {
        TextComponent.text = QuestCopy;
    }
}
