// Stand-in for CommandTerminal's CommandShell: named commands with argument-count checks, run from a typed line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CommandTerminal
{
    public class CommandShell
    {
        /// <summary>
        /// Names are matched ignoring case.
        /// </summary>
        public Dictionary<string, CommandInfo> Commands { get; } = new Dictionary<string, CommandInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The error of the last command run, or null.
        /// </summary>
        private string lastErrorMessage;

        public bool IsError => lastErrorMessage != null;

        /// <summary>
        /// A negative maxArgCount allows any number of arguments.
        /// </summary>
        public void AddCommand(string name, Action<CommandArg[]> proc, int minArgCount, int maxArgCount, string help)
        {
            Commands[name] = new CommandInfo { proc = proc, min_arg_count = minArgCount, max_arg_count = maxArgCount, help = help };
        }

        /// <summary>
        /// Adds every static method of the program marked [RegisterCommand], under its name less
        /// the word "Command" (CommandSetConfig is the command SetConfig).
        /// </summary>
        public void RegisterCommands()
        {
            foreach (Type type in typeof(CommandShell).Assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    RegisterCommandAttribute attribute = method.GetCustomAttribute<RegisterCommandAttribute>();
                    if (attribute != null)
                    {
                        Action<CommandArg[]> proc = (Action<CommandArg[]>)Delegate.CreateDelegate(typeof(Action<CommandArg[]>), method);
                        AddCommand(method.Name.Replace("Command", ""), proc, attribute.MinArgCount, attribute.MaxArgCount, attribute.Help);
                    }
                }
            }
        }

        /// <summary>
        /// The shell's own command: logs each command's name and help text.
        /// </summary>
        public void Help(CommandArg[] args)
        {
            foreach (KeyValuePair<string, CommandInfo> command in Commands.OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase))
            {
                UnityEngine.Debug.Log(command.Key + ": " + command.Value.help);
            }
        }

        /// <summary>
        /// The first word is the command's name, the other words (split at white space) its
        /// arguments.
        /// </summary>
        public void RunCommand(string line)
        {
            lastErrorMessage = null;
            string[] words = (line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            string name = words[0];
            CommandArg[] arguments = words.Skip(1).Select(x => new CommandArg { String = x }).ToArray();
            if (!Commands.TryGetValue(name, out CommandInfo command))
            {
                IssueErrorMessage("Command " + name + " could not be found");
            }
            else if (arguments.Length < command.min_arg_count)
            {
                IssueErrorMessage(name + " requires at least " + command.min_arg_count + " arguments");
            }
            else if (command.max_arg_count >= 0 && arguments.Length > command.max_arg_count)
            {
                IssueErrorMessage(name + " takes at most " + command.max_arg_count + " arguments");
            }
            else
            {
                command.proc(arguments);
            }
        }

        public void IssueErrorMessage(string message)
        {
            lastErrorMessage = message;
        }
    }
}
