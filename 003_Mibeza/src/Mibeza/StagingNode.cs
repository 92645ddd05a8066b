/*
 * Changes the environment staging by spawning the bank's staging sequence with the target staging
 * and transition effect. If the environment already shows this staging and it isn't flagged to
 * always trigger, the node exits at once without spawning anything.
 */
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Common/Staging")]
    [Node.NodeTint("#007b94")]
    public class StagingNode : StepNode
    {
        public Staging staging;
        public MonoBehaviour transitionFX;

        private const string SEQUENCE_NAME = "Staging";

        public override void OnEnter()
        {
            base.OnEnter();

            if (Utility.Singleton<EnvironmentManager>.Instance.IsSameStaging(staging) && !staging.alwaysTriggered)
            {
                OnExit();
                return;
            }

            ChangeStagingSequence changeStagingSequence =
                InstantiateSequenceFromBank<ChangeStagingSequence>(SEQUENCE_NAME);

            changeStagingSequence.staging = staging;
            changeStagingSequence.transitionFXScript = transitionFX;
        }
    }
}
