/*
 * Graph node that starts the WaitForSaidPhrase sequence and passes it the node's id and the
 * matchAnyWord option.
 */
using TMPro;
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Common/Wait For Phrase")]
    public class WaitForSaidPhraseNode : StepNode
    {
        public string id;

        /// <summary>
        /// Private but serialized, so it is set in the editor and copied to the sequence on entry.
        /// </summary>
        [SerializeField, Tooltip("If ticked on, the recognition will not try to match to words.")]
        private bool matchAnyWord;

        private const string SEQUENCE_NAME = "WaitForSaidPhrase";

        public override void OnEnter()
        {
            base.OnEnter();

            WaitForSaidPhraseSequence sequence = this.InstantiateSequenceFromBank<WaitForSaidPhraseSequence>(SEQUENCE_NAME);
            sequence.matchAnyWord = matchAnyWord;
            sequence.id = this.id;
        }
    }
}
