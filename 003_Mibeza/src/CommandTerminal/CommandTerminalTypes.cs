/*
 * Shared data types for the command terminal: a command with its handler and argument-count
 * bounds, a logged line with its kind and stack trace, and the terminal's open state.
 */
using System;

namespace CommandTerminal
{
    public struct CommandInfo
    {
        public Action<CommandArg[]> proc;
        public int max_arg_count;
        public int min_arg_count;
        public string help;
    }

    public struct LogItem
    {
        public TerminalLogType type;
        public string message;
        public string stack_trace;
    }

    /// <summary>
    /// The first five members have the same order and values as UnityEngine.LogType (Error, Assert,
    /// Warning, Log, Exception), so a cast maps them one to one; Input and ShellMessage have no
    /// counterpart there.
    /// </summary>
    public enum TerminalLogType
    {
        Error,
        Assert,
        Warning,
        Message,
        Exception,
        Input,
        ShellMessage
    }

    public enum TerminalState
    {
        Close,
        OpenSmall,
        OpenFull
    }
}
