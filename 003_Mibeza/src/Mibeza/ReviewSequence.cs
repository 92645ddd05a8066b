/*
 * Runs a self-assessment review: on first entry it shows an intro popup, then runs the survey UI,
 * averages the ratings into a number and a grade, and fills a checklist with the questions ordered
 * from lowest to highest rating. Questions already revisited are dimmed in that checklist. The
 * user's checklist choice goes to the owning StepNode's OnExit, either as a question ID or as
 * "exit". PreviousExercises is what makes later entries differ: it turns off the intro, turns on
 * ShowResponses, and gives the survey the last revisited question.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Audio;
using Mibeza.UI;
using Mibeza.Utility;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza
{
    public class ReviewSequence : Sequence
    {
        [ReadOnly]
        public Survey         SelfAssessmentSurvey;
        [ReadOnly]
        public List<string>   PreviousExercises = new List<string>();

        /// <summary>
        /// True once any exercise has been revisited; decides whether the intro shows and whether
        /// earlier responses are displayed.
        /// </summary>
        bool ReEntered => PreviousExercises.Count > 0;
        
        [SerializeField] SurveyUI surveyUI;
        [SerializeField] DialogUI popupUI;
        [SerializeField] DialogUI reviewUI;
        /// <summary>
        /// Indexed by rating minus one, so a rating of 1 uses starIcons[0] and a rating of 3 uses
        /// starIcons[2].
        /// </summary>
        [SerializeField] Sprite[] starIcons;

        /// <summary>
        /// Maps an average rating to a grade from 1 to 3, used as the suffix of a review/grade
        /// localisation key: 2.0 gives 1, 3.5 gives 2 and 4.0 gives 3.
        /// </summary>
        int ScoreToGrade(float score)
        {
            if (score <= 2) return 1;
            if (score < 4) return 2;
            return 3;
        }

        protected override IEnumerator TimelineCR()
        {
            AppSettings.SoftPauseAllowed = true;
            
            yield return null; // Wait a frame to ensure choice has been set on the previous sequence (or instantly jump back - this allows the scorecard popup to be closed)
            
            if (!ReEntered)
            {
                popupUI.Populate(
                    Localisation.GetText(SelfAssessmentSurvey.ID + "/intro/header"), 
                    Localisation.GetText(SelfAssessmentSurvey.ID + "/intro/text"), 
                    Localisation.GetText("CONTINUE"));
                yield return popupUI.RunCR();
            }
            
            surveyUI.ShowResponses = ReEntered;
            yield return surveyUI.Run(SelfAssessmentSurvey, PreviousExercises.Count > 0 ? PreviousExercises[PreviousExercises.Count - 1]:"");
            
            var surveyResults = surveyUI.GetPreviousSurveyResults();
            
            // Pairs each question index with its rating and sorts ascending by rating, so
            // sortedList[0] is the lowest-rated question; both the checklist rows and the
            // selection handling below read this order.
            var sortedList = new List<KeyValuePair<int, int>>();
            float total = 0;
            for (int i = 0; i < surveyResults.results.Count; i++)
            {
                total += surveyResults.results[i].rating;
                sortedList.Add(new KeyValuePair<int, int>(i, surveyResults.results[i].rating));
            }
            sortedList.Sort((x, y) => x.Value.CompareTo(y.Value));
            
            var avg = total / surveyResults.results.Count;
            GameObject my_canvas = this.gameObject;
            TextUtils.SetText(my_canvas,"Average",string.Format("{0:F1}",avg)); //number
            TextUtils.SetLocalisedText(my_canvas,"Grade","review/grade" + ScoreToGrade(avg)); //word

            var checklist = reviewUI.transform.GetComponentInChildren<ChecklistUI>(); //Transform that´s color changes to red/yellow/green 

            // Checklist row i shows the i-th lowest-rated question; rows beyond the question count
            // are hidden.
            for (int i = 0; i < checklist.transform.childCount; i++)
            {
                var item = checklist.GetItem(i);
                if (i < SelfAssessmentSurvey.questions.Length) //assessment
                {
                    TextUtils.SetLocalisedText(item, "Title", SelfAssessmentSurvey.ID + "/" + SelfAssessmentSurvey.questions[sortedList[i].Key] + "/header");
                   
                    // Questions already in PreviousExercises are drawn at one-third opacity.
                    var done = PreviousExercises.Contains(SelfAssessmentSurvey.questions[sortedList[i].Key]);
                    
                    Scenegraph.Find(item, "Title").GetComponent<TextMeshProUGUI>().color = done ? new Color(1,1,1,0.33f) : Color.white;
                    var image = Scenegraph.Find(item, "Rating").GetComponentInChildren<Image>();
                    
                    image.sprite = starIcons[sortedList[i].Value - 1];
                    image.color = done ? new Color(1, 1, 1, 0.33f) : Color.white;
                    // Rows start invisible here, before checklist.ShowCR runs.
                    item.GetComponent<CanvasGroup>().alpha = 0;
                }
                else
                {
                    item.gameObject.SetActive(false);
                }
				AppSettings.SoftPauseAllowed = false; //Pausing should not be allowed in middle of assessment, after review it may be permitted.
            }

            var node = nodeOwner as StepNode;
			
            var selectionMade = false;
            while (!selectionMade)
            {
                yield return reviewUI.ShowCR();
                yield return checklist.ShowCR();//different coroutine otherwise things quickly become overly complex

                yield return reviewUI.WaitForUserSelectionCR();

                // Locks UI presses during the half-second pause and the hide animation, so no
                // extra press is taken before the outcome is applied.
                UIInput.lockUIPresses = true;
                yield return new WaitForSeconds(0.5f);
                yield return reviewUI.HideCR();
                UIInput.lockUIPresses = false;
				
                if (node == null)
                {
                    Debug.LogError("No node owner found");
                    yield break;
                }
				
                if (reviewUI.SelectedOption > 0) //normal behaviour, go back to one of the steps
                {
                    // Option k maps to sortedList[k-1], the k-th lowest-rated question; for
                    // example, option 1 picks the question with the smallest rating and exits with
                    // its ID.
                    int index = sortedList[reviewUI.SelectedOption-1].Key;
                    
                    selectionMade = true;
                    node.OnExit(SelfAssessmentSurvey.questions[index]);
                }
                else if(reviewUI.SelectedOption == 0) //Exiting review
                {
                    node.OnExit("exit");
                }
            }
        }
    }
}
