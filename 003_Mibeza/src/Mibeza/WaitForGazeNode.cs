/*
 * Graph node that starts the WaitForGaze sequence and hands it the gaze target, the reminder
 * script and part, and two timings.
 */
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Wait For Gaze")]
    [NodeWidth(350)]
    public class WaitForGazeNode : StepNode
    {
        public string gazeTargetID;

        public Script reminderScript;
        public string reminderPart;

        /// <summary>
        /// Sent to the sequence as reminderTime, with exitAfter sent as exitTime; the defaults are
        /// 3 and 10.
        /// </summary>
        public float playReminderAfter = 3f;
        [Tooltip("The time AFTER the reminder that the node exits")]
        public float exitAfter = 10f;

        private const string SEQUENCE_NAME = "WaitForGaze";

        public override void OnEnter()
        {
            base.OnEnter();

            WaitForGazeSequence sequence = this.InstantiateSequenceFromBank<WaitForGazeSequence>(SEQUENCE_NAME);

            sequence.gazeTargetID = this.gazeTargetID;

            sequence.reminderScript = this.reminderScript;
            sequence.reminderPart = this.reminderPart;
            sequence.reminderTime = playReminderAfter;
            sequence.exitTime = exitAfter;
        }
    }
}
