/*
 * Debug panel for stored logs: the clear button empties every log and then appends the Info logs
 * that remain, while the show-all button replaces the panel text with every log.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugDisplayLogPanel : ScrollableTextDisplayUI
{
    [SerializeField]
    private Button clearButton;

    [SerializeField]
    private Button showAllLogsButton;

    private void Start()
    {
        clearButton.onClick.AddListener(() =>
        {
            BSLogger.ClearAllLogs();
            AddText(DebugLogFormatter.FormatLogs(BSLogger.GetLogs(BSLogger.LogClassification.Info)));
        });

        showAllLogsButton.onClick.AddListener(() =>
        {
            log.text = string.Empty;
            AddText(DebugLogFormatter.FormatLogs(BSLogger.GetAllLogs()));
        });
    }
}
