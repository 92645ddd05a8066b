/*
 * Static logger that keeps every Log call as a classified entry and also keeps a rolling buffer of
 * raw Unity log lines for copying. Log writes a coloured, tagged line to the Unity console only in
 * debug builds. It records the entry and raises OnLog in every build. HandleRawLog is subscribed
 * to Unity's log callback by DebugModeController, and GetAllRawLogs joins whatever that buffer
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

public static class BSLogger
{
    /// <summary>
    /// Shared and unbounded until ClearAllLogs. GetAllLogs hands out this same instance, so callers
    /// see later additions and any clear.
    /// </summary>
    public static List<Logs> logs = new List<Logs>();
    /// <summary>
    /// Formatted raw Unity log entries, oldest first, capped at 500 by HandleRawLog.
    /// </summary>
    static List<string> logLines = new List<string>();

    public class Logs
    {
        public LogClassification classification;
        public string            message;
    }

    public enum LogClassification
    {
        Info,
        Transcript,
        Step,
        Network,
        Error
    }

    public static Action<string, LogClassification> OnLog;

    public static void Log(string message, LogClassification logClassification = LogClassification.Info)
    {
        bool shouldLog = true;
        shouldLog = false;

        // shouldLog was just forced to false, so console output depends only on this debug-build
        // flag.
        if (UnityEngine.Debug.isDebugBuild)
        {
            shouldLog = true;
        }

        if (shouldLog)
        {
            // Each classification gets its own rich-text colour in the prefix, e.g. Error with
            // "oops" prints "[<color=#FF0000>BS Error</color>] oops". A value outside the five
            // names prints nothing but is still stored below.
            if (logClassification == LogClassification.Info)
                FireLog("[<color=#FF9416>BS " + logClassification.ToString() + "</color>] " + message);
            else if (logClassification == LogClassification.Transcript)
                FireLog("[<color=#C068F6>BS " + logClassification.ToString() + "</color>] " + message);
            else if (logClassification == LogClassification.Step)
                FireLog("[<color=#0076FF>BS " + logClassification.ToString() + "</color>] " + message);
            else if (logClassification == LogClassification.Network)
                FireLog("[<color=#00FF00>BS " + logClassification.ToString() + "</color>] " + message);
            else if (logClassification == LogClassification.Error)
                FireLog("[<color=#FF0000>BS " + logClassification.ToString() + "</color>] " + message);
        }

        // Stored even when nothing was printed, so release builds still accumulate entries here.
        logs.Add(new Logs() { classification = logClassification, message   = message });

        // Subscribers receive the bare message, without the colour prefix.
        OnLog?.Invoke(message, logClassification);
    }

    static void FireLog(string message)
    {
        var stackTrace = new StackTrace(1, true);
        var methodBase = stackTrace.GetFrame(0);
        // A null message is printed as an empty line instead of passing null to Unity.
        UnityEngine.Debug.Log((message ?? ""));
    }

    /// <summary>
    /// Builds a new list in insertion order, but the Logs objects in it are the same ones held in
    /// the master list.
    /// </summary>
    public static List<Logs> GetLogs(LogClassification logClassification)
    {
        var L = new List<Logs>();
        foreach (var g in logs)
        {
            if (g.classification == logClassification)
            {
                L.Add(g);
            }
        }

        return L;
    }

    public static List<Logs> GetAllLogs()
    {
        return logs;
    }

    public static void ClearAllLogs()
    {
        logs.Clear();
    }
    
    public static void HandleRawLog(string logString, string stackTrace, UnityEngine.LogType type)
    {
        // Skip warnings
        if (type == UnityEngine.LogType.Warning)
            return;

        // An entry is local time, log type and message, followed by the stack trace on the next
        // line, so one entry can span several lines.
        var line = $"{DateTime.Now:HH:mm:ss} [{type}] {logString}\n{stackTrace}";
        logLines.Add(line);

        // Keep max of 500
        if (logLines.Count > 500)
            logLines.RemoveAt(0);
    }
    public static string GetAllRawLogs()
    {
        return string.Join("\n", logLines);
    }
}
