using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.Startup
{
    public static partial class DemoContent
    {
        /// <summary>
        /// Rate two speaking skills, say how ready you feel (a Likert answer: the two left
        /// answers lead to a tip first), then review the skills: rate them again against the first
        /// ratings, and practise the skill rated lowest, listed first; the feedback ends the unit.
        /// </summary>
        static Scenario SurveyDemo()
        {
            var scenario = NewScenario(out var graph);
            var skills = Node<SurveyNode>(graph, "Skills");
            skills.survey = SkillsSurvey("demo-survey-skills");
            skills.exitSurvey = false;

            var ready = Node<SurveyNode>(graph, "Ready");
            var likert = ScriptableObject.CreateInstance<LikertSurvey>();
            Views.Set(likert, "id", "demo-survey-ready");
            likert.questions = new[] { "ready" };
            likert.maxScore = 4;
            ready.survey = likert;
            ready.surveyUIPrefabOverride = StepPrefabs.LikertSurveyUI();
            ready.questionID = "ready";
            ready.resetResults = true;
            ready.branchResult = true;
            ready.exitSurvey = false;
            var tip = Exercise(graph, "Tip", "demo-survey/tip");

            var review = Node<ReviewNode>(graph, "Review");
            review.survey = SkillsSurvey("demo-survey-review");
            review.RefreshPorts();
            var feedback = Node<FeedbackNode>(graph, "Feedback");
            feedback.feedbackSetup = ScriptableObject.CreateInstance<Feedback>();
            Views.Set(feedback.feedbackSetup, "id", "demo-survey");
            feedback.feedbackSetup.allowMultiSelection = true;
            feedback.feedbackSetup.optionsIDs = new List<string> { "useful", "tooLong", "moreExamples" };

            Link(Node<StartNode>(graph, "Start"), "exit", skills);
            Link(skills, "exit", ready);
            Link(ready, "A", tip);
            Link(tip, "buttons 0", review);
            Link(ready, "B", review);
            foreach (string skill in review.survey.questions)
            {
                var practice = Exercise(graph, "Practise " + skill, "demo-survey/practise/" + skill);
                Link(review, skill, practice);
                Link(practice, "buttons 0", review);
            }
            Link(review, "exit", feedback);
            Link(feedback, "exit", End(graph));
            return scenario;
        }

        /// <summary>
        /// The self-assessment of two skills, rated 1 to 5; its surveys share a group, so each
        /// compares with the other's ratings.
        /// </summary>
        static Survey SkillsSurvey(string id)
        {
            var survey = ScriptableObject.CreateInstance<Survey>();
            Views.Set(survey, "id", id);
            Views.Set(survey, "groupID", "demo-survey-skills");
            survey.questions = new[] { "clarity", "listening" };
            survey.maxScore = 5;
            return survey;
        }

        /// <summary>
        /// A GenericPopup with its title, text and Continue ("&lt;id&gt;/title", "&lt;id&gt;/text",
        /// "&lt;id&gt;/continue"), which leaves by "buttons 0".
        /// </summary>
        static GenericPopup Exercise(BSNodeGraph graph, string name, string id)
        {
            var popup = Node<GenericPopup>(graph, name);
            popup.prefab = StepPrefabs.Popup(name);
            popup.translationID = id;
            popup.buttons = new List<string> { "continue" };
            popup.hasButtons = true;
            Buttons(popup);
            return popup;
        }
    }
}
