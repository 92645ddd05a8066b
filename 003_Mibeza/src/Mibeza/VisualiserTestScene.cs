/*
 * Scene helper whose public methods start, calibrate, stop and clear a visualiser found by script
 * target id. Start and calibrate begin performance analysis with the configured UI config and
 * start the microphone before sending their command. Stop ends analysis and the microphone before
 * sending stop, and clear only sends clear. Start rescans script targets once, before any lookups.
 */
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    public class VisualiserTestScene : MonoBehaviour
    {
        [SerializeField]
        private string scriptTargetID = "Visualiser";

        [SerializeField]
        private VolumeDetector volumeDetector;

        [SerializeField]
        private AnalysisUIConfig analysisUIConfig;

        private void Start()
        {
            ScriptTarget.Rescan();
        }

        public void StartCalibrateVisualiser()
        {
            PerformanceAnalysisManager.Instance.CallAnalysisAction(AnalysisActionType.Start, analysisUIConfig);
            BSMicrophone.Instance.StartMicrophone(false);
            // The lookup is repeated on every call. The command strings are the constants that
            // Slide_VolumeVisualiserCombo switches on.
            var visualiser = ScriptTarget.Find(scriptTargetID);
            visualiser.SetCommand(Slide_VolumeVisualiserCombo.CommandStartCalibrate);
        }

        public void StartVisualiser()
        {
            PerformanceAnalysisManager.Instance.CallAnalysisAction(AnalysisActionType.Start, analysisUIConfig);
            BSMicrophone.Instance.StartMicrophone(false);
            var visualiser = ScriptTarget.Find(scriptTargetID);
            visualiser.SetCommand(Slide_VolumeVisualiserCombo.CommandStart);
        }
        public void StopVisualiser()
        {
            PerformanceAnalysisManager.Instance.CallAnalysisAction(AnalysisActionType.Stop);
            BSMicrophone.Instance.End();
            var visualiser = ScriptTarget.Find(scriptTargetID);
            visualiser.SetCommand(Slide_VolumeVisualiserCombo.CommandStop);
        }
        public void ClearVisualiser()
        {
            var visualiser = ScriptTarget.Find(scriptTargetID);
            visualiser.SetCommand(Slide_VolumeVisualiserCombo.CommandClear);
        }

        private void Update()
        {
        }
    }
}
