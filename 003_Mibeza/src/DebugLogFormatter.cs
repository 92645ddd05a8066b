/*
 * Turns logger entries into text for display or upload. FormatLogTMP wraps each line in rich-text
 * colour tags chosen by classification, FormatLogNetwork writes a plainer bracketed line, and
 * FormatLogs concatenates either form over a list. Both prefix the line with a timestamp that
 * carries its own colour tags.
 */
using System;
using System.Collections.Generic;

public static class DebugLogFormatter
{
    public static string FormatLogs(List<BSLogger.Logs> logs, DebugType debugType = DebugType.TMP)
    {
        string currentLog = "";

        foreach (var log in logs)
        {
            // Only TMP gets the coloured form; Console and Network both fall through to
            // FormatLogNetwork. An empty list returns an empty string.
            if (debugType == DebugType.TMP)
            {
                currentLog += DebugLogFormatter.FormatLogTMP(log.message, log.classification);
            }
            else
            {
                currentLog += DebugLogFormatter.FormatLogNetwork(log.message, log.classification);
            }
        }

        return currentLog;
    }

    public static string FormatLogTMP(string message, BSLogger.LogClassification classification)
    {
        var modifier = string.Empty;
        var currentTimeStamp = GetCurrentTimeStamp();

        // Info and any unlisted classification share one colour; each of the other three cases has
        // its own. Every result ends with a newline so appended lines stay separate.
        switch (classification)
        {
            case BSLogger.LogClassification.Info:
                modifier = $"{currentTimeStamp}[<color=#FF9416>BS {classification.ToString()}</color>] {message}\n";
                break;
            case BSLogger.LogClassification.Transcript:
                modifier = $"{currentTimeStamp}[<color=#C068F6>BS {classification.ToString()}</color>] {message}\n";
                break;
            case BSLogger.LogClassification.Step:
                modifier = $"{currentTimeStamp}[<color=#0076FF>BS {classification.ToString()}</color>] {message}\n";
                break;
            case BSLogger.LogClassification.Network:
                modifier = $"{currentTimeStamp}[<color=#00FF00>BS {classification.ToString()}</color>] {message}\n";
                break;
            default:
                modifier = $"{currentTimeStamp}[<color=#FF9416>BS {classification.ToString()}</color>] {message}\n";
                break;
        }

        return modifier;
    }

    public static string FormatLogNetwork(string message, BSLogger.LogClassification classification)
    {
        return $"{GetCurrentTimeStamp()}[{classification.ToString()}] {message}\n";
    }

    private static string GetCurrentTimeStamp()
    {
        // At 14:05:09 the result is [14:05:09] - with each of the three numbers inside its own
        // colour tag.
        var hh = string.Format($"<color=#d59af9>{DateTime.Now:HH}</color>");
        var mm = string.Format($"<color=#d9a4fa>{DateTime.Now:mm}</color>");
        var ss = string.Format($"<color=#ddaefa>{DateTime.Now:ss}</color>");

        return $"[{hh}:{mm}:{ss}] - ";
    }

    public enum DebugType
    {
        Console,
        TMP,
        Network
    }
}
