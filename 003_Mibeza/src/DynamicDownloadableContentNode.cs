/*
 * On entering the node, creates the DynamicDownloadableContent sequence from the bank and fills
 * its config with this node's mode. It adds the current environment's scene ID and the avatar IDs
 * chosen in customisation storage. The scene ID is also written to the session state "sceneID".
 */
using System;
using System.Linq;
using Mibeza;
using Mibeza.Utility;
using UnityEngine;
using XNode;
using CharacterInfo = Mibeza.CharacterInfo;

[Node.NodeTint("#0047AB")]
[Node.CreateNodeMenu("Common/DynamicDownloadableContent")]
public class DynamicDownloadableContentNode : StepNode
{
    public DynamicDownloadableContentSequence.Mode mode;
    private const string SEQUENCE_NAME = "DynamicDownloadableContent";
    public string environmentKey = "environment";
    public string avatarsKey = "avatars";

    public override void OnEnter()
    {
        base.OnEnter();

        var sequence = InstantiateSequenceFromBank<DynamicDownloadableContentSequence>(SEQUENCE_NAME);

        EnvironmentInfo environmentInfo = CustomisationsStorage.GetCurrentCustomisationValue<EnvironmentInfo>(environmentKey);
        
        ScenarioManager.Instance.currentSession.SetState("sceneID", environmentInfo.sceneID);
        
        var avatarInfo = CustomisationsStorage.GetCurrentCustomisationValue<CharacterInfo[]>(avatarsKey);
        
        DynamicDownloadableContentSequence.Config config = new DynamicDownloadableContentSequence.Config();
        config.mode = mode;
        // Only the currently selected environment is listed.
        config.environments = new string[] {environmentInfo.sceneID};
        // A missing avatar list becomes an empty array, so the config never carries a null avatar
        // list.
        config.avatars = avatarInfo != null ? avatarInfo.Select(a => a.avatarID).ToArray() : Array.Empty<string>();

        sequence.config = config;
    }
}
