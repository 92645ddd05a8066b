// Stand-in for CommandTerminal's RegisterCommandAttribute: marks a static method taking CommandArg[] as a terminal command.
using System;

namespace CommandTerminal
{
    /// <summary>
    /// The command is named after the method, less the word "Command"; a negative MaxArgCount (the default) allows any
    /// number of arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RegisterCommandAttribute : Attribute
    {
        public string Help { get; set; } = "";
        public int MinArgCount { get; set; }
        public int MaxArgCount { get; set; } = -1;
    }
}
