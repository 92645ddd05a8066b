/*
 * Debug panel whose submit button uploads the Step logs, in the plain bracketed format, through
 * LogUploader, with status lines written to this panel.
 */
using System.Collections;
using Mibeza;
using UnityEngine;
using UnityEngine.UI;

public class DebugStepsPanel : ScrollableTextDisplayUI
{
    [SerializeField]
    private LogUploader logUploader;

    [SerializeField]
    private Button submitButton;

    private void Start()
    {
        submitButton.onClick.AddListener(() =>
        {
            StartCoroutine(SubmitTranscriptToMibezaGo());
        });
    }

    IEnumerator SubmitTranscriptToMibezaGo()
    {
        // Disabled for the whole upload so a second click cannot start another while it runs.
        submitButton.interactable = false;
        yield return logUploader.SubmitLogToMibezaGo(DebugLogFormatter.FormatLogs(BSLogger.GetLogs(BSLogger.LogClassification.Step), DebugLogFormatter.DebugType.Network), this);
        submitButton.interactable = true;
    }
}
