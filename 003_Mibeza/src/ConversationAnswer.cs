/*
 * Inspector-editable answer to a conversation question: the script section it plays, its score or
 * category, whether a feedback box shows, and where the conversation goes next.
 * default(ConversationAnswer) has null strings, score 0 and FeedbackUIOptions.None.
 */
using System;
using UnityEngine;

[Serializable]
public struct ConversationAnswer
{
    [Tooltip("The ID of the script section that will play on selecting this answer")]
    public string scriptSectionID;

    [Tooltip("The score for this answer, if using categories then put 1 in here, if no categories then 1 for the right answer, 0 for a wrong answer")]
    public int score;

    [Tooltip("This is the category for the answer - normally A,B,C,D as specified in the Conversation Scriptable Object. At the end the category with the most selected answers wins.")]
    public string category;

    [Tooltip("Show a text box before the character starts to speak Translation id = questionID/OptionNumber/field e.g. question1/1/header")]
    public FeedbackUIOptions feedbackUIOptions;

    [Tooltip("Put the ID of the User Dialog ID to go to after playing the response, type STOP to terminate the conversation here (after response), or RESTART to restart the restart the node. If left empty, it goes to the next question.")]
    public string nextQuestion;

    /// <summary>
    /// None is the zero member, so an answer whose option was never set shows no feedback box.
    /// </summary>
    public enum FeedbackUIOptions
    {
        None,
        Post,
        Pre
    }
}
