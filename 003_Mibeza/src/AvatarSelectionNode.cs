using Mibeza;
using UnityEngine;
using Mibeza.Utility;
using XNode;

/// <summary>
/// Shows the avatar selection UI; the node does not exit here, so the exit is left to the sequence.
/// </summary>
[Node.CreateNodeMenu("Lobby/Avatar Selection")]
public class AvatarSelectionNode : StepNode
{

    [SerializeField]
    bool backButtonEnabled = true;

    [Tooltip("If you want to customize your avatar selection UI drop a prefab here. ")]
    [SerializeField]
    private GameObject customPrefab;

    const string SEQUENCE_NAME = "AvatarSelection";

    /// <summary>
    /// Main branch function. Called whenever node is about to execute.
    /// </summary>
    public override void OnEnter() {
        base.OnEnter();

        // Load the custom avatar selection UI if we have one defined in the node, otherwise load from our sequence banks
        var avatarSelectionSequence = customPrefab 
            ? InstantiatePrefabObj<AvatarSelectionSequence>(customPrefab)
            : InstantiateSequenceFromBank<AvatarSelectionSequence>(SEQUENCE_NAME);

        // Set the sequence's Back Button
        avatarSelectionSequence.avatarSelectionUI.backButtonEnabled = backButtonEnabled;
    }
}
