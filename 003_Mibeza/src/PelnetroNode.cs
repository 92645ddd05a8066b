using Mibeza;
using UnityEngine;
using XNode;

/// <summary>
/// Hands the embodiment settings to the Pelnetro sequence, which decides when the node exits.
/// </summary>
[Node.CreateNodeMenu("Common/Pelnetro")]
public class PelnetroNode : StepNode
{
    public bool switchBackToUser;
    public string avatarToEmbody;
    public PlayerRig.PoVMode poVMode;

    [Tooltip("Check this if you wanna do Pelnetro even when VoiceAlternateInput Accessibility setting is turned on")]
    public bool bypassVoiceAlternateInput;

    const string SEQUENCE_NAME = "Pelnetro";
    /// <summary>
    /// Main branch function. Called whenever node is about to execute.
    /// </summary>
    public override void OnEnter() {
        base.OnEnter();
        // Every field is copied onto the sequence right after it is created from the bank.
        var mibeZaequence = InstantiateSequenceFromBank<MibeZaequence>(SEQUENCE_NAME);
        mibeZaequence.avatarToEmbody = avatarToEmbody;
        mibeZaequence.switchBackToUser = switchBackToUser;
        mibeZaequence.poVMode = poVMode;
        mibeZaequence.bypassVoiceAlternateInput = bypassVoiceAlternateInput;
    }
}
