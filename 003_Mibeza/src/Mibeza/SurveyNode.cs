/*
 * Spawns the bank's survey sequence, configures it from this node and can swap in a custom survey
 * UI prefab. Whether that prefab is named "SurveyUI_Likert" decides the Likert settings. The
 * question ID and result reset are passed only for Likert, and skipping is allowed only when the
 * survey is not Likert.
 */
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Common/Survey")]
    public class SurveyNode : StepNode
    {
        public Survey survey;
        public bool exitSurvey = true;
        private bool allowSkip = true;
        public GameObject surveyUIPrefabOverride;

        public string questionID;
        public bool resetResults;
        public bool branchResult;

        // Branch answer options
        [Tooltip("The left two answers")]
        [Output]
        public Empty A;
        [Tooltip("The right two answers")]
        [Output]
        public Empty B;
        private const string SEQUENCE_NAME = "Survey";


        public override void OnEnter()
        {
            base.OnEnter();
            SurveySequence surveySequence = InstantiateSequenceFromBank<SurveySequence>(SEQUENCE_NAME);


            surveySequence.survey = survey;
            surveySequence.exitSurvey = exitSurvey;
            surveySequence.allowSkip = allowSkip;

            if (surveyUIPrefabOverride) surveySequence.SetSurveyUI(surveyUIPrefabOverride);

            // The null-conditional makes this false when there is no override. For example, with
            // no prefab, allowSkip ends up true, questionID "" and resetResults false.
            bool isLikertScaleSurvey = surveyUIPrefabOverride?.name == "SurveyUI_Likert";

            // This assignment is to maintain up to date format (string result) for the SurveySequence on XML Nodes that were created before the change (int result)
            surveySequence.questionID = isLikertScaleSurvey ? questionID : "";
            surveySequence.resetResults = isLikertScaleSurvey ? resetResults : false;
            surveySequence.allowSkip = !isLikertScaleSurvey;
        }
    }
}
