/*
 * Cycles a child TextMeshPro label through texts, REC then STOP by default, wrapping to the first
 * entry; with two entries Toggle moves the index 0, 1, 0.
 */
using TMPro;
using UnityEngine;

public class ToggleText : MonoBehaviour
{
    TextMeshProUGUI btnText;

    public string[] texts = new string[] { "REC", "STOP" };

    int textIdx;

    void Start()
    {
        textIdx = 0;

        btnText = GetComponentInChildren<TextMeshProUGUI>();
        SetText();
    }

    public void Toggle()
    {
        if (texts.Length == 0)
            return;

        textIdx++;
        textIdx %= texts.Length;

        SetText();
    }

    void SetText()
    {
        if(btnText != null && texts != null && texts.Length > 0)
            btnText.text = texts[textIdx];
    }

}
