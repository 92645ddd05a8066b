// Stand-in for UnityEngine's Debug (engine stand-in): writes to Debug.writer (stand-in only; Console.Error when null) and raises Application.logMessageReceived.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        // Stand-in only: where log lines go (null = Console.Error); set TextWriter.Null to silence.
        public static TextWriter writer;

        public static bool isDebugBuild => true;

        static void Write(LogType type, string message, string stackTrace)
        {
            (writer ?? Console.Error).WriteLine((type == LogType.Log ? message : "[" + type + "] " + message) + (type == LogType.Exception ? "\n" + stackTrace : ""));
            Application.RaiseLog(message, stackTrace, type);
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", "");

        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", "");

        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", "");

        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        public static void LogException(Exception exception, Object context) => LogException(exception);
    }
}
