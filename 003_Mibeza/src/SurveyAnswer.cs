/*
 * Serializable pair linking a question ID to the integer answer given.
 */
using System;

[Serializable]
public struct SurveyAnswer
{
    public string questionID;
    public int    answer;

    public SurveyAnswer(string questionID, int answer)
    {
        this.questionID = questionID;
        this.answer     = answer;
    }
}
