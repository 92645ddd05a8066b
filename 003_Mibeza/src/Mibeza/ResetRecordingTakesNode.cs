/*
 * Deletes recording takes from a recording data asset, then exits. Depending on the chosen option
 * it deletes all takes, one take by ID, or each ID in a list.
 */
using XNode;
using UnityEngine;

namespace Mibeza
{
    [Node.NodeTint("#FF9999")]
    [CreateNodeMenu("Common/Clear Recording Takes")]
    public class ResetRecordingTakesNode : StepNode
    {
        public RecordingData recordingData;
        [SerializeField] ResetOption resetOption;
        [SerializeField] string takeIDToDelete;
        [SerializeField] string[] takeIDsToDelete;

        /// <summary>
        /// ONE reads only takeIDToDelete and MULTIPLE reads only takeIDsToDelete; the other field
        /// is ignored in each case.
        /// </summary>
        public enum ResetOption
        {
            ALL,
            ONE,
            MULTIPLE,
        }

        public override void OnEnter()
        {
            base.OnEnter();

            switch (resetOption)
            {
                case ResetOption.ALL:
                    recordingData.recordingTakeData.ClearRecordings();
                    break;
                case ResetOption.ONE:
                    recordingData.recordingTakeData.ClearRecording(takeIDToDelete);
                    break;
                case ResetOption.MULTIPLE:
                    // IDs are cleared in list order; a duplicate ID just calls ClearRecording a
                    // second time.
                    foreach (var takeID in takeIDsToDelete)
                    {
                        recordingData.recordingTakeData.ClearRecording(takeID);
                    }
                    break;
            }

            OnExit();
        }
    }
}
