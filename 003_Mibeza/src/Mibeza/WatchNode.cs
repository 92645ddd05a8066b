/*
 * Graph node that starts the Watch sequence for a script section. OnEnter calls the base entry
 * first, then instantiates the sequence from the bank and copies the node's options onto it.
 */
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Common/Watch Animation")]
    public class WatchNode : StepNode
    {
        public Script script;
        public string section;
        public bool useMultiTakeParts;
        /// <summary>
        /// Camera reset on entry, progress controls and stopping animation on exit are on by
        /// default; resetting the camera afterwards is off.
        /// </summary>
        public bool resetCameraOnEntry = true;
        public bool showProgressControls = true;
        public bool stopAnimationOnExit = true;
        public bool resetCameraAfter;
        public bool leaveEarly;
        [Tooltip("Use this for important watch sequences where we want to understand user attention")]
        public bool trackUser;
        public bool showSkipButton;

        public ScriptSectionWordTimings wordTimings;

        public string localisationTabID;
        
        private const string SEQUENCE_NAME = "Watch";

        public override void OnEnter()
        {
            base.OnEnter();

            WatchSequence watchSequence = this.InstantiateSequenceFromBank<WatchSequence>(SEQUENCE_NAME);

            watchSequence.script = this.script;
            watchSequence.showProgressControls = this.showProgressControls;
            // The section string passes through StateManagement.GetStateString before reaching the
            // sequence, unlike the other values, which are copied as they are.
            watchSequence.section = StateManagement.GetStateString(this.section);
            watchSequence.resetCameraOnEntry = this.resetCameraOnEntry;
            // The node's resetCameraAfter feeds the sequence's resetCameraOnExit.
            watchSequence.resetCameraOnExit = this.resetCameraAfter;
            watchSequence.scriptSectionWordTimings = this.wordTimings;
            watchSequence.localisationTabID = this.localisationTabID;
            watchSequence.leaveEarly = this.leaveEarly;
            watchSequence.trackUser = this.trackUser;
            watchSequence.showSkipButton = this.showSkipButton;
            watchSequence.stopAnimationOnExit = this.stopAnimationOnExit;
        }
    }
}
