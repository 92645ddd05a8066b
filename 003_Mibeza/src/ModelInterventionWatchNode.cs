/*
 * Passes this node's settings to a ModelInterventionWatchSequence created by InstantiateSequence.
 * The script is swapped for its version in the app's current language before it is handed over.
 * The section, avatar, seat and pelnetroWith strings are passed unchanged.
 */
using Mibeza;
using XNode;

[CreateNodeMenu("Common/Model Intervention Watch")]
public class ModelInterventionWatchNode : StepNode
{
    public Script script;
    public string modelInteractionScriptSection;
    public string modelInteractionAvatar;
    public string pelnetroWith;
    public string modelInteractionUserSeat;
    
    public override void OnEnter()
    {
        base.OnEnter();
        
        ModelInterventionWatchSequence modelSequence = InstantiateSequence<ModelInterventionWatchSequence>();
        
        Script scriptAsset = Script.GetLocalisedVersion(AppSettings.CurrentLanguageCode, script);

        modelSequence.script = scriptAsset;
        modelSequence.modelInteractionScriptSection = modelInteractionScriptSection;
        modelSequence.pelnetroWith = pelnetroWith;
        modelSequence.modelInteractionAvatar = modelInteractionAvatar;
        modelSequence.modelInteractionUserSeat = modelInteractionUserSeat;
    }
}
