/*
 * Roleplay customisation whose MapParamsToState, after the base mapping, copies its read-only
 * fields into the current ScenarioManager session's state under fixed keys, for example difficulty
 * under CUSTOMISATION_DIFFICULTY.
 */
using System;


namespace Mibeza
{
    [Serializable]
    public class RoleplayCustomisationFlat : CustomisationFlat
    {
        /// <summary>
        /// Shown read-only in the Odin inspector; these values reach the session only through
        /// MapParamsToState.
        /// </summary>
        [Sirenix.OdinInspector.ReadOnly] public string avatar;
        [Sirenix.OdinInspector.ReadOnly] public string content;
        [Sirenix.OdinInspector.ReadOnly] public string environment;
        [Sirenix.OdinInspector.ReadOnly] public string instruction;
        [Sirenix.OdinInspector.ReadOnly] public string length;
        [Sirenix.OdinInspector.ReadOnly] public string chatPromptId;
        [Sirenix.OdinInspector.ReadOnly] public string analysisPromptId;
        [Sirenix.OdinInspector.ReadOnly] public string difficulty;
        [Sirenix.OdinInspector.ReadOnly] public string customisationDescription;
        [Sirenix.OdinInspector.ReadOnly] public bool submissionMandatory;

        public override void MapParamsToState(string customisationID)
        {

            base.MapParamsToState(customisationID);

            // Without a ScenarioManager there is no session to write to; the base mapping has
            // already run by this point.
            if (Mibeza.Utility.Singleton<ScenarioManager>.Instance == null)
            {
                UnityEngine.Debug.LogError("Scenario Manager Singleton is not created");
                return;
            }

            var ss_currentSession = Mibeza.Utility.Singleton<Mibeza.ScenarioManager>.Instance.currentSession;
            ss_currentSession.SetState("CUSTOMISATION_DIFFICULTY", this.difficulty);
            // Written as lower case "true" or "false", since bool.ToString gives "True" or
            // "False".
            ss_currentSession.SetState("CUSTOMISATION_SUBMISSION_MANDATORY", this.submissionMandatory.ToString().ToLower());
            ss_currentSession.SetState("ROLEPLAY_AVATAR", this.avatar);
            ss_currentSession.SetState("CUSTOMISATION_CONTENT", this.content);
            ss_currentSession.SetState("ROLEPLAY_ENVIRONMENT", this.environment);
            ss_currentSession.SetState("CUSTOMISATION_LENGTH", this.length);
            ss_currentSession.SetState("ROLEPLAY_CHAT_PROMPT", this.chatPromptId);
            ss_currentSession.SetState("ROLEPLAY_ANALYSIS_PROMPT", this.analysisPromptId);
            ss_currentSession.SetState("CUSTOMISATION_INSTRUCTION", this.instruction);
            ss_currentSession.SetState("ROLEPLAY_DESCRIPTION", this.customisationDescription);
        }
    }
}
