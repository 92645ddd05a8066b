/// <summary>
/// Receiver of broadcast Commands; its default methods add or remove itself from CommandsCentre's
/// list.
/// </summary>
public interface ICommand
{
    void Invoke(Command command);

    public void RegisterCommandReceiver()
    {
        CommandsCentre.RegisterCommandReceiver(this);
    }

    public void UnregisterCommandReceiver()
    {
        CommandsCentre.UnregisterCommandReceiver(this);
    }
}
