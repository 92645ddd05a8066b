/*
 * Debug panel for Transcript logs: ShowTranscript appends them, or a notice when there are none,
 * and the submit button uploads them through LogUploader in the plain bracketed format. The submit
 * button stays disabled while an upload runs.
 */
using System.Collections;
using System.Linq;
using Mibeza;
using UnityEngine;
using UnityEngine.UI;

public class DebugTranscriptPanel : ScrollableTextDisplayUI
{
    [SerializeField]
    private LogUploader logUploader;

    [SerializeField]
    private Button submitButton;

    public enum LogStatus
    {
        Log,
        Pass,
        Fail
    }

    private void OnEnable()
    {
        // Enables submit whenever GetLogs returns a list, even an empty one; only null disables
        // it.
        submitButton.interactable = BSLogger.GetLogs(BSLogger.LogClassification.Transcript) != null;
    }

    private void Start()
    {
        submitButton.onClick.AddListener(() =>
        {
            StartCoroutine(SubmitTranscriptToMibezaGo());
        });
    }

    public void ShowTranscript()
    {
        // With no transcript entries a notice is appended instead and nothing else is shown.
        if (!BSLogger.GetLogs(BSLogger.LogClassification.Transcript).Any())
        {
            AddText(DebugLogFormatter.FormatLogTMP("There is currently no transcript. Please complete an intervention to the the analysis panel", BSLogger.LogClassification.Info));
            return;
        }

        AddText(DebugLogFormatter.FormatLogs(BSLogger.GetLogs(BSLogger.LogClassification.Transcript)));
    }

    IEnumerator SubmitTranscriptToMibezaGo()
    {
        submitButton.interactable = false;
        yield return logUploader.SubmitLogToMibezaGo(DebugLogFormatter.FormatLogs(BSLogger.GetLogs(BSLogger.LogClassification.Transcript), DebugLogFormatter.DebugType.Network), this);
        submitButton.interactable = true;
    }
}
