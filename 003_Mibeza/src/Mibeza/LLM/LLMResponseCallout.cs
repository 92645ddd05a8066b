/*
 * Turns a callout evaluation into session state. ReceiveResponse copies inferenceId, error and
 * data from the deserialised body and sets status to Success. SaveResponse stores the closed-loop
 * flag and the analysis, then works through the role codes delegated to three characters. A first
 * pass counts each role across all lists, a second pass writes per-character counts and role
 * flags, and a final check records whether all three roles were handed out. A character's keys are
 * written only when that character's list is non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Utility;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMResponseCallout : LLMResponseData
    {
        [ReadOnly] public LLMCallout data;

        public override void Init()
        {
            status = LLMResponseStatus.NotStarted;
            inferenceId = "";
            error = new LLMError();
            data = new LLMCallout();
        }

        /// <summary>
        /// data.delegations must be non-null, because every branch reads from it; the lists inside
        /// it may be null.
        /// </summary>
        public override void SaveResponse(string requestID)
        {
            ScenarioManager.Instance.currentSession.SetState(requestID + "_closedLoop", data.closedLoop.ToString().ToLower());
            ScenarioManager.Instance.currentSession.SetState(requestID + "_calloutAnalysis", data.calloutAnalysis);

            // check roles assigned to each character
            int compressions = 1;
            int airway = 2;
            int defibrillator = 3;

            // NOTE: role assignment -  0: "nothing", 1: "compressions", 2: "airway", 3: "defibrillator"

            int compressionsAssigned = 0; int airwayAssigned = 0; int defibrillatorAssigned = 0;
            // Counts each role across all lists, including duplicates inside one list, so that the
            // flags below can tell whether a role went to exactly one entry.
            if (data.delegations.Tala != null)
            {
                compressionsAssigned += data.delegations.Tala.Count((int p) => p == compressions);
                airwayAssigned += data.delegations.Tala.Count((int p) => p == airway);
                defibrillatorAssigned += data.delegations.Tala.Count((int p) => p == defibrillator);
            }
            if (data.delegations.Peter != null)
            {
                compressionsAssigned += data.delegations.Peter.Count((int p) => p == compressions);
                airwayAssigned += data.delegations.Peter.Count((int p) => p == airway);
                defibrillatorAssigned += data.delegations.Peter.Count((int p) => p == defibrillator);
            }
            if (data.delegations.Zachary != null)
            {
                compressionsAssigned += data.delegations.Zachary.Count((int p) => p == compressions);
                airwayAssigned += data.delegations.Zachary.Count((int p) => p == airway);
                defibrillatorAssigned += data.delegations.Zachary.Count((int p) => p == defibrillator);
            }

            // A role flag is "true" only when that role was counted exactly once and this
            // character holds it. Example: Tala [1,2], Peter [1], Zachary [3] makes
            // compressionsAssigned 2, so tala_compressions and peter_compressions are both
            // "false", while tala_airway and zachary_defibrillator are "true".
            if (data.delegations.Tala != null)
            {
                // This is the raw list length, with duplicates and zeros included. Tala [2,2]
                // stores "2", and because airwayAssigned is then 2, tala_airway is "false".
                ScenarioManager.Instance.currentSession.SetState(requestID + "_tala_delegationsCount", data.delegations.Tala.Count.ToString());
                ScenarioManager.Instance.currentSession.SetState(requestID + "_tala_compressions", (compressionsAssigned == 1 && data.delegations.Tala.Contains(compressions)).ToString().ToLower());
                ScenarioManager.Instance.currentSession.SetState(requestID + "_tala_airway", (airwayAssigned == 1 && data.delegations.Tala.Contains(airway)).ToString().ToLower());
                ScenarioManager.Instance.currentSession.SetState(requestID + "_tala_defibrillator", (defibrillatorAssigned == 1 && data.delegations.Tala.Contains(defibrillator)).ToString().ToLower());
            }
            if (data.delegations.Peter != null)
            {
                ScenarioManager.Instance.currentSession.SetState(requestID + "_peter_delegationsCount", data.delegations.Peter.Count.ToString());
                ScenarioManager.Instance.currentSession.SetState(requestID + "_peter_compressions", (compressionsAssigned == 1 && data.delegations.Peter.Contains(compressions)).ToString().ToLower());
                ScenarioManager.Instance.currentSession.SetState(requestID + "_peter_airway", (airwayAssigned == 1 && data.delegations.Peter.Contains(airway)).ToString().ToLower());
                ScenarioManager.Instance.currentSession.SetState(requestID + "_peter_defibrillator", (defibrillatorAssigned == 1 && data.delegations.Peter.Contains(defibrillator)).ToString().ToLower());
            }
            if (data.delegations.Zachary != null)
            {
                ScenarioManager.Instance.currentSession.SetState(requestID + "_zachary_delegationsCount", data.delegations.Zachary.Count.ToString());
                ScenarioManager.Instance.currentSession.SetState(requestID + "_zachary_compressions", (compressionsAssigned == 1 && data.delegations.Zachary.Contains(compressions)).ToString().ToLower());
                ScenarioManager.Instance.currentSession.SetState(requestID + "_zachary_airway", (airwayAssigned == 1 && data.delegations.Zachary.Contains(airway)).ToString().ToLower());
                ScenarioManager.Instance.currentSession.SetState(requestID + "_zachary_defibrillator", (defibrillatorAssigned == 1 && data.delegations.Zachary.Contains(defibrillator)).ToString().ToLower());
            }

            // Unlike the flags above, this check ignores duplicates. It needs all three lists to
            // be non-null and each role code to appear in at least one of them, so Tala [1,1],
            // Peter [2], Zachary [3] gives "true", and any null list gives "false".
            bool allTasksAssigned = false;
            if (data.delegations.Tala != null && data.delegations.Peter != null && data.delegations.Zachary != null)
            {
                if (data.delegations.Tala.Contains(compressions) || data.delegations.Peter.Contains(compressions) || data.delegations.Zachary.Contains(compressions))
                {
                    if (data.delegations.Tala.Contains(airway) || data.delegations.Peter.Contains(airway) || data.delegations.Zachary.Contains(airway))
                    {
                        if (data.delegations.Tala.Contains(defibrillator) || data.delegations.Peter.Contains(defibrillator) || data.delegations.Zachary.Contains(defibrillator))
                        {
                            allTasksAssigned = true;
                        }
                    }
                }
            }
            // This key is written on every save, unlike the per-character keys.
            ScenarioManager.Instance.currentSession.SetState(requestID + "_allTasksAssigned", (allTasksAssigned).ToString().ToLower());
        }

        public override void ReceiveResponse(ResponseHelper response)
        {
            // Deserialisation errors are not caught here; they reach the caller and status stays
            // unchanged.
            LLMResponseCallout responseData = JsonConvert.DeserializeObject<LLMResponseCallout>(response.Text);
            status = LLMResponseStatus.Success;
            inferenceId = responseData.inferenceId;
            error = responseData.error;
            data = responseData.data;

        }
    }

    [Serializable]
    public class LLMCallout
    {
        public string calloutAnalysis;
        public bool closedLoop;
        public Delegations delegations;
    }

    /// <summary>
    /// Each list holds the role codes assigned to one character, read from the JSON arrays of the
    /// same names.
    /// </summary>
    [Serializable]
    public class Delegations
    {
        /// <summary>
        /// A 0 or an unknown code adds to the list length but matches no role.
        /// </summary>
        public List<int> Tala;
        public List<int> Peter;
        public List<int> Zachary;
    }
}
