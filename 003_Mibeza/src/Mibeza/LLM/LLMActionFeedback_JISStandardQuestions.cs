/*
 * Reuses the CAR request shape but takes the interview question, hints and guidance from a
 * JISQuestionsBank entry instead of an earlier response. The base SetActionData and its requestID
 * lookup are never run. The inherited IsParametersSet still checks all four fields.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.LLM
{
    [Serializable]
    public class LLMActionFeedback_JISStandardQuestions : LLMActionFeedbackCAR
    {
        public JISQuestionsBank JISQuestionsBank;
        public string questionStateID;
        
        public override void SetActionData(List<StateData> stateIDs)
        {
            string enumQuestionType = StateManagement.GetStateString(questionStateID);
            JISQuestionsBank.JISQuestion questionData = JISQuestionsBank.GetQuestion(enumQuestionType);

            this.endUserId = Singleton<UserProfileManager>.Instance?.userProfile.ID ?? "anonymous";
            this.parameters.candidate_answer = Singleton<ScenarioManager>.Instance?.currentSession.GetState(stateIDs.Find(x => x.parameter == "candidate_answer").stateID);
            // stateIDs must hold an entry whose parameter equals the question type's name, and
            // that entry's stateID becomes the action ID.
            this.actionId = stateIDs.Find(x => x.parameter == questionData.type.ToString()).stateID;
            this.parameters.interview_question = questionData.interviewQuestion;
            this.parameters.hints = questionData.hints;
            this.parameters.guidance = questionData.guidance;
        }
    }
}
