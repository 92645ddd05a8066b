/*
 * Spawns the bank's "Recording" sequence prefab and copies this node's inspector settings onto it,
 * then parents any add-on prefabs under that sequence. The node does not call OnExit here; the
 * spawned sequence is set up with this node as its owner. The two title keys are written only when
 * their toggles are on, so otherwise the sequence keeps whatever values it already holds.
 */
using UnityEngine;
using UnityEngine.Serialization;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Common/User Recording")]
    [Node.NodeTint("#F65757")]
    public class RecordingNode : StepNode
    {
        public RecordingData recordingData;
        
        [Tooltip("Optional. These get instantiated into the scene so we can extend functionality.")]
        public GameObject[] addOnPrefabs;

        [SerializeField] private bool overrideTakeID;
        [SerializeField] private string takeID;
        [SerializeField] private bool allowSkip;
        [SerializeField] private bool saveTranscriptToState;
        [SerializeField] private string transcriptStateKey;
        [SerializeField] private bool useSlides;
        [Tooltip("Optional context for the recording. This will be used to identify the recording in the database.")]
        [SerializeField] private string context;
        [SerializeField, Tooltip("This boolean will hide all of the UIs from the sequence. Use only when another class is overriding UI.")]
        private bool disableUI;
        [SerializeField] private bool immediateStart;
        [SerializeField] bool skipCountdown;
        [SerializeField] private bool autoStop;
        [SerializeField] private float maxSilence;
        [SerializeField] private bool customRecordingTitle;
        [SerializeField] private string customRecordingTitleKey;
        [SerializeField] private bool customTypeInPanelTitle;
        [SerializeField] private string customTypeInPanelTitleKey;

        [SerializeField, FormerlySerializedAs("normalizeModeMode")] private NormalizeMode normalizeMode = NormalizeMode.Single;

        private const string SEQUENCE_NAME = "Recording";

        public override void OnEnter()
        {
            base.OnEnter();

            var recordingSequence = InstantiateSequenceFromBank<RecordingSequence>(SEQUENCE_NAME);

            recordingSequence.recordingData = recordingData;
            // The take ID falls back to the recording data's ID. For example, with overrideTakeID
            // off and recordingData.ID "intro", the take ID is "intro" whatever the takeID field
            // holds.
            recordingSequence.takeID = !overrideTakeID ? recordingData.ID : takeID;
            recordingSequence.allowSkip = allowSkip;
            recordingSequence.saveTranscriptToState = saveTranscriptToState;
            recordingSequence.transcriptStateKey = transcriptStateKey;
            recordingSequence.useSlides = useSlides;
            // The context field may contain mustache placeholders, which are resolved against the
            // current session states; an empty context or a missing session yields an empty
            // string.
            recordingSequence.context = StateManagement.GetStateString(context);
            recordingSequence.immediateStart = immediateStart;
            recordingSequence.autoStop = autoStop;
            recordingSequence.maxSilence = maxSilence;
            // Casts between two separate enum types by their underlying integer value, so the
            // member order of both enums must stay aligned.
            recordingSequence.normalizeMode = (RecordingSequence.NormalizeMode)normalizeMode;
            recordingSequence.skipCountdown = skipCountdown;
            recordingSequence.disableUI = disableUI;

            if (customRecordingTitle)
            {
                recordingSequence.recordingTitleKey = customRecordingTitleKey;
            }

            if (customTypeInPanelTitle)
            {
                recordingSequence.typeInPanelTitleKey = customTypeInPanelTitleKey;
            }

            // Create any addon prefabs
            if (addOnPrefabs is not { Length: > 0 })
            {
                // A null or empty add-on array ends the setup here, so no add-ons are created.
                return;
            }

            foreach (var addOnPrefab in addOnPrefabs)
            {
                // Passing false keeps each add-on's local transform relative to the sequence.
                // Because the add-ons are parented under the sequence object, they are destroyed
                // with it when the step exits.
                Instantiate(addOnPrefab, recordingSequence.transform, false);
            }
        }
        
        /// <summary>
        /// Replaces any configured add-ons with a one-element array, discarding earlier entries;
        /// the change takes effect on the next OnEnter.
        /// </summary>
        public void AddOnPrefab(GameObject addonObj)
        {
            var ls = new System.Collections.Generic.List<GameObject>();
            ls.Add(addonObj);

            this.addOnPrefabs = ls.ToArray();
        }
    }
}
