/*
 * Debug panel whose two buttons re-download localisation data and apply it: source 0 for the main
 * file and source 1 for the current module. Each download runs as a coroutine with its button
 * disabled until it ends, and progress messages are appended to the panel.
 */
using System.Collections;
using Mibeza;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class DebugLocalisationPanel : ScrollableTextDisplayUI
{
    [SerializeField]
    private Button refreshMainButton;

    [SerializeField]
    private Button refreshModuleButton;

    private void Start()
    {
        refreshMainButton.onClick.AddListener(() => { StartCoroutine(RefreshMainLocFile()); });

        refreshModuleButton.onClick.AddListener(() => { StartCoroutine(RefreshModuleLocFile()); });
    }

    IEnumerator RefreshMainLocFile()
    {
        AddText(DebugLogFormatter.FormatLogTMP("Updating main localisation file", BSLogger.LogClassification.Info));
        refreshMainButton.interactable = false;
        // The downloaded data is applied only after the import coroutine has finished.
        yield return LocalizationManager.Sources[0].Import_Google_Coroutine(false, true);
        LocalizationManager.Sources[0].ApplyDownloadedDataFromGoogle();
        AddText(DebugLogFormatter.FormatLogTMP("Main localisation file updated", BSLogger.LogClassification.Info));
        refreshMainButton.interactable = true;
    }

    IEnumerator RefreshModuleLocFile()
    {
        // The module source is refreshed only inside content; otherwise a message is shown and the
        // coroutine ends with the button still enabled.
        if (!StepSequencer.Instance.InsideContent())
        {
            AddText(DebugLogFormatter.FormatLogTMP("You need to be inside a module to update a module localisation file", BSLogger.LogClassification.Info));
            yield break;
        }

        AddText(DebugLogFormatter.FormatLogTMP("Updating current module localisation file", BSLogger.LogClassification.Info));
        refreshModuleButton.interactable = false;
        yield return LocalizationManager.Sources[1].Import_Google_Coroutine(false, true);
        LocalizationManager.Sources[1].ApplyDownloadedDataFromGoogle();
        AddText(DebugLogFormatter.FormatLogTMP("Current module localisation file updated", BSLogger.LogClassification.Info));
        refreshModuleButton.interactable = true;
    }
}
