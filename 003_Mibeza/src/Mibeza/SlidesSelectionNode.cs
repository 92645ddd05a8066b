/*
 * Spawns the bank's presentation slides selection sequence and passes it a localisation ID. It
 * does not exit itself; the spawned sequence is set up with this node as its owner.
 */
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Common/Presentation Slides Selection")]
    public class SlidesSelectionNode : StepNode
    {
        [SerializeField] private string localisationID;
        
        private const string SEQUENCE_NAME = "PresentationSlidesSelection";
        
        public override void OnEnter()
        {
            base.OnEnter();

            var slidesSelectionSequence = InstantiateSequenceFromBank<SlidesSelectionSequence>(SEQUENCE_NAME);

            slidesSelectionSequence.localisationID = localisationID;
        }
    }
}
