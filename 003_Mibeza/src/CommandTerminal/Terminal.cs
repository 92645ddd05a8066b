// Stand-in for CommandTerminal's Terminal: holds the shell and the open/closed state; registers help and the [RegisterCommand] methods on Awake.
using UnityEngine;

namespace CommandTerminal
{
    public class Terminal : MonoBehaviour
    {
        /// <summary>
        /// Exists before any terminal does, so commands can be added at any time.
        /// </summary>
        public static CommandShell Shell { get; } = new CommandShell();

        public bool initial_open;

        public TerminalState State { get; private set; }

        public bool IsClosed => State == TerminalState.Close;

        public void SetState(TerminalState new_state)
        {
            State = new_state;
        }

        private void Awake()
        {
            Shell.AddCommand("help", Shell.Help, 0, 0, "List the commands");
            Shell.RegisterCommands();
        }
    }
}
