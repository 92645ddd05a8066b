/*
 * Turns a checkback evaluation into string flags in session state. ReceiveResponse copies
 * inferenceId, error and data from the deserialised body and sets status to Success. SaveResponse
 * stores the analysis and the notChecked codes as a comma-separated list. For each of the two code
 * arrays it also stores three "true"/"false" flags, with code 1 mapped to medication, 2 to monitor
 * and 3 to followup. Every key is written on each save, whether the arrays are null, empty or
 * filled.
 */
using System;
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;
using System.Linq;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMResponseCheckback : LLMResponseData
    {
        [ReadOnly] public LLMCheckback data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();
            data = new LLMCheckback();
        }

        public override void SaveResponse(string requestID)
        {
            ScenarioManager.Instance.currentSession.SetState(requestID + "_cbAnalysis", data.cbAnalysis);

            // Example: notChecked [3,1] stores "3,1" in the order received, while a null or empty
            // array stores an empty string.
            if (data.notChecked != null && data.notChecked.Count() > 0)
            {
                string join = string.Join(",", data.notChecked.Select(p => p.ToString()).ToArray());
                ScenarioManager.Instance.currentSession.SetState(requestID + "_notChecked", join);
            }
            else
            {
                ScenarioManager.Instance.currentSession.SetState(requestID + "_notChecked", "");
            }

            // With notChecked [3,1] the flags are medication "true", monitor "false" and followup
            // "true". Codes outside 1 to 3 appear in the joined list but set no flag, and
            // duplicates change nothing.
            if (data.notChecked != null)
            {
                if (data.notChecked.Contains(1))
                {
                    ScenarioManager.Instance.currentSession.SetState(requestID + "_medication_notChecked", "true");
                }
                else
                {
                    ScenarioManager.Instance.currentSession.SetState(requestID + "_medication_notChecked", "false");
                }

                if (data.notChecked.Contains(2))
                {
                    ScenarioManager.Instance.currentSession.SetState(requestID + "_monitor_notChecked", "true");
                }
                else
                {
                    ScenarioManager.Instance.currentSession.SetState(requestID + "_monitor_notChecked", "false");
                }

                if (data.notChecked.Contains(3))
                {
                    ScenarioManager.Instance.currentSession.SetState(requestID + "_followup_notChecked", "true");
                }
                else
                {
                    ScenarioManager.Instance.currentSession.SetState(requestID + "_followup_notChecked", "false");
                }
            }
            else
            {
                // A null array gives all three flags as "false", the same result as an empty
                // array.
                ScenarioManager.Instance.currentSession.SetState(requestID + "_medication_notChecked", "false");
                ScenarioManager.Instance.currentSession.SetState(requestID + "_monitor_notChecked", "false");
                ScenarioManager.Instance.currentSession.SetState(requestID + "_followup_notChecked", "false");
            }

            // needsCorrection uses the same code mapping but is not joined into a list of its own;
            // a null array gives all three flags as "false".
            if (data.needsCorrection != null)
            {
                if (data.needsCorrection.Contains(1))
                {
                    ScenarioManager.Instance.currentSession.SetState(requestID + "_medication_needsCorrection", "true");
                }
                else
                {
                    ScenarioManager.Instance.currentSession.SetState(requestID + "_medication_needsCorrection", "false");
                }

                if (data.needsCorrection.Contains(2))
                {
                    ScenarioManager.Instance.currentSession.SetState(requestID + "_monitor_needsCorrection", "true");
                }
                else
                {
                    ScenarioManager.Instance.currentSession.SetState(requestID + "_monitor_needsCorrection", "false");
                }

                if (data.needsCorrection.Contains(3))
                {
                    ScenarioManager.Instance.currentSession.SetState(requestID + "_followup_needsCorrection", "true");
                }
                else
                {
                    ScenarioManager.Instance.currentSession.SetState(requestID + "_followup_needsCorrection", "false");
                }
            }
            else
            {
                ScenarioManager.Instance.currentSession.SetState(requestID + "_medication_needsCorrection", "false");
                ScenarioManager.Instance.currentSession.SetState(requestID + "_monitor_needsCorrection", "false");
                ScenarioManager.Instance.currentSession.SetState(requestID + "_followup_needsCorrection", "false");
            }
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            // Deserialisation exceptions are not caught here, so they reach the caller before
            // status changes.
            LLMResponseCheckback responseData = JsonConvert.DeserializeObject<LLMResponseCheckback>(response.Text);
            status = LLMResponseStatus.Success;
            inferenceId = responseData.inferenceId;
            error = responseData.error;
            data = responseData.data;
        }

    }

    /// <summary>
    /// Both arrays hold item codes, of which SaveResponse maps only 1, 2 and 3; either array may be
    /// null or empty.
    /// </summary>
    [Serializable]
    public class LLMCheckback
    {
        public string cbAnalysis;
        public int[] notChecked;
        public int[] needsCorrection;
    }
}
