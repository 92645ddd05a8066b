/*
 * When entered, creates the agreement prompt from the prefab and passes it the source, agreement
 * key, mandatory flag and locale key set on the node.
 */
using UnityEngine;
using Mibeza;
using Mibeza.Utility;
using XNode;

[CreateNodeMenu("Lobby/Agreement")]
public class AgreementNode : StepNode
{
    [SerializeField] private GameObject prefab;

    [Header("Options")]
    [SerializeField]  string agreementKey = "eula";
    [SerializeField]  bool agreementMandatory = true;
    [SerializeField] AgreementAcceptanceSequence.Source source; 
    [SerializeField] string localeKey;
    
    
    public override void OnEnter()
    {
        base.OnEnter();
        var acceptanceSequence = InstantiatePrefabObj<AgreementAcceptanceSequence>(prefab);
        acceptanceSequence.SetOptions(source, agreementKey, agreementMandatory, localeKey);
 
    }

}
