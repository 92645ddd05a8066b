/*
 * Broadcasts each Command to a shared static list of receivers, in registration order.
 */
using System.Collections.Generic;

public static class CommandsCentre
{
    public static List<ICommand> commandReceivers = new List<ICommand>();

    public static void InvokeCommand(Command command)
    {
        // Changing the list from inside Invoke makes this loop throw.
        foreach (ICommand commandReceiver in commandReceivers)
        {
            commandReceiver.Invoke(command);
        }
    }

    public static void RegisterCommandReceiver(ICommand commandReceiver)
    {
        // Duplicates are kept and invoked twice; Remove drops only one.
        commandReceivers.Add(commandReceiver);
    }

    public static void UnregisterCommandReceiver(ICommand commandReceiver)
    {
        commandReceivers.Remove(commandReceiver);
    }
}
