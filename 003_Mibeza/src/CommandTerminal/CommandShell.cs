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
        public string LastErrorMessage { get; private set; }

        public bool IsError => LastErrorMessage != null;

        public void AddCommand(string name, CommandInfo info)
        {
            Commands[name] = info;
        }

        /// <summary>
        /// A negative maxArgCount allows any number of arguments.
        /// </summary>
        public void AddCommand(string name, Action<CommandArg[]> proc, int minArgCount = 0, int maxArgCount = -1, string help = "")
        {
            AddCommand(name, new CommandInfo { proc = proc, min_arg_count = minArgCount, max_arg_count = maxArgCount, help = help });
        }

        /// <summary>
        /// Adds every static method marked [RegisterCommand] in this assembly and in the loaded
        /// assemblies that reference it, under the attribute's Name or else the method's name.
        /// </summary>
        public void RegisterCommands()
        {
            Assembly own = typeof(CommandShell).Assembly;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly != own && !assembly.GetReferencedAssemblies().Any(x => x.FullName == own.FullName))
                {
                    continue;
                }
                foreach (Type type in assembly.GetTypes())
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        RegisterCommandAttribute attribute = method.GetCustomAttribute<RegisterCommandAttribute>();
                        if (attribute != null)
                        {
                            Action<CommandArg[]> proc = (Action<CommandArg[]>)Delegate.CreateDelegate(typeof(Action<CommandArg[]>), method);
                            AddCommand(attribute.Name ?? method.Name, proc, attribute.MinArgCount, attribute.MaxArgCount, attribute.Help);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first word is the command's name, the other words (split at white space) its
        /// arguments.
        /// </summary>
        public void RunCommand(string line)
        {
            string[] words = (line ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                LastErrorMessage = null;
                return;
            }
            RunCommand(words[0], words.Skip(1).Select(x => new CommandArg { String = x }).ToArray());
        }

        public void RunCommand(string commandName, CommandArg[] arguments)
        {
            LastErrorMessage = null;
            if (!Commands.TryGetValue(commandName, out CommandInfo command))
            {
                IssueErrorMessage("Command " + commandName + " could not be found");
            }
            else if (arguments.Length < command.min_arg_count)
            {
                IssueErrorMessage(commandName + " requires at least " + command.min_arg_count + " arguments");
            }
            else if (command.max_arg_count >= 0 && arguments.Length > command.max_arg_count)
            {
                IssueErrorMessage(commandName + " takes at most " + command.max_arg_count + " arguments");
            }
            else
            {
                command.proc(arguments);
            }
        }

        public void IssueErrorMessage(string message)
        {
            LastErrorMessage = message;
        }
    }
}
