/*
 * Base panel that appends text to a TMP label and keeps its scroll view at the bottom.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScrollableTextDisplayUI : MonoBehaviour
{
    [SerializeField]
    protected TMP_Text log;

    [SerializeField]
    private ScrollRect scroller;

    public void AddText(string message)
    {
        log.text += message;
        StartCoroutine(WaitToScrollToBottom());
    }

    IEnumerator WaitToScrollToBottom()
    {
        // Waiting for the end of the frame lets the layout grow to fit the new text first; 0 is
        // the bottom of a ScrollRect.
        yield return new WaitForEndOfFrame();
        scroller.verticalNormalizedPosition = 0f;
    }

    public void ClearText()
    {
        log.text = "";
    }
}
