/*
 * Runs a rating survey as a coroutine: it shows one question at a time and builds a row of score
 * buttons from the survey's minimum and maximum score. It then waits until the user confirms a
 * rating with the continue button or skips, and saves each answer before moving on. Every answer
 * is merged into a JSON list kept in the session state under "SURVEYS", saved to local storage,
 * and posted as a reporting event. Clicks, keyboard or voice commands (through Invoke) and the
 * continue button all change shared fields (newRating, userConfirmed, lockClicks,
 * userSelectedSkip), and the loop in Run polls those fields. Init must run before any other
 * method, because it loads the stored results and builds the buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Animancer;
using Mibeza.Audio;
using Mibeza.Utility;
using Newtonsoft.Json;

namespace Mibeza.UI
{
    public class SurveyUI : DialogUI, ICommand
    {
        [Tooltip("If was answered previously then show the last rating")]
        [SerializeField] private bool compareWithLastRating = true;

        [Tooltip("When pressing a rating, highlight the ratings below like filling up")]
        [SerializeField] private bool fillRating = true;
        [SerializeField] private bool allowSkip;
        [SerializeField] private bool showResponses = true;
        [SerializeField] private bool showPerfectScoreResponse;
        [SerializeField] private Color delimiterHighlightColor = new Color(1f, 0.5803922f, 0.08627451f, 0.25f);
        [SerializeField] private Color delimiterNormalColor = new Color(1f, 1f, 1f, 0.25f);
        [SerializeField] private GameObject scoreButtonPrefab;
        [SerializeField] private Button continueButton;
        [SerializeField] private Button skipButton;

        public bool ShowResponses
        {
            get => showResponses;
            set => showResponses = value;
        }

        /// <summary>
        /// Stored results for every survey, read from session state in Init; both
        /// GetPreviousSurveyResults and UpdateSurveyResults work on this list.
        /// </summary>
        private List<SurveyResults> surveys;

        /// <summary>
        /// Rating picked for the current question. Run resets it to -1 for each question, so
        /// UserSelectConfirmation ignores the continue button until a score is picked.
        /// </summary>
        private int newRating;

        private CanvasGroup responseGroup;
        private CanvasGroup questionGroup;

        private TextMeshProUGUI rangeLowText;
        private TextMeshProUGUI rangeHighText;
        private TextMeshProUGUI titleText;
        private TextMeshProUGUI questionText;
        private TextMeshProUGUI legendText;
        private TextMeshProUGUI instructionsText;

        private GameObject delimiterHolder;
        private Transform ratingButtonsParent;
        private Transform ratingFillParent;
        private RectTransform previousFill;
        /// <summary>
        /// Two children of the fill group: child 0 marks the earlier rating and child 1 fills up to
        /// the picked rating.
        /// </summary>
        private RectTransform currentFill;

        private CanvasGroup canvasGroup;
        /// <summary>
        /// Width of the fill group, used as the full fill length when working out fill offsets.
        /// </summary>
        private float fillFullLength;

        private readonly int selectedHash = Animator.StringToHash("Selected");
        private readonly int highlightedHash = Animator.StringToHash("Highlighted");
        private readonly int normalHash = Animator.StringToHash("Normal");
        private readonly int responseHash = Animator.StringToHash("Response");
        private readonly int questionHash = Animator.StringToHash("Question");

        [NonSerialized] public List<Button> scoringButtons = new List<Button>();

        /// <summary>
        /// Set while clicks must be ignored: before a question is ready and after a choice is
        /// confirmed.
        /// </summary>
        private bool lockClicks = true;

        private bool userConfirmed = false;
        private int previousRating = 0;
        private int scoreButtonsCount = 0;
        private Animator surveyAnimator;

        [HideInInspector]
        public Survey currentSurvey;

        public Action<int> OnRatingPressed;
        public Action<int> OnQuestionPopulated;

        private bool userSelectedSkip = false;

        private ICommand commandReceiver;

        /// <summary>
        /// Runs the whole survey, or only the question whose ID is given. Each pass of the loop
        /// fills in the question, waits for a confirm or a skip, stores and reports the rating,
        /// plays the response, then resets the UI. A skip leaves the loop at once, so the skipped
        /// question and any later ones are not saved.
        /// </summary>
        public IEnumerator Run(Survey survey, string questionID = "")
        {   
            //Setup
            Init(survey);
            gameObject.SetActive(true);
            // The buttons were just created in Init, so the layout is rebuilt and a frame passes
            // before their positions are read for the fill.
            yield return ForceRebuildUI();
            
            //Try setup animator
            surveyAnimator = Scenegraph.GetComponentInChild<Animator>(gameObject, "Content");
            if(surveyAnimator == null) {
                Debug.LogError("Missing an animator on the Content element");
                yield break;
            }
            
            currentSurvey = survey;
            // Stays null when compareWithLastRating is off; the ?. and null checks below then give
            // a previous rating of 0 and "not previously rated".
            var previousSurveyResults = default(SurveyResults);

            if(compareWithLastRating) {
                previousSurveyResults = GetPreviousSurveyResults();
            }
            
            var surveyResults = new SurveyResults(survey);
            
            var questionStartIndex = 0;
            var questionCount = survey.questions.Length;

            // With a question ID the loop covers just that question. For example, an ID at index 2
            // gives start 2 and end 3.
            if(!string.IsNullOrEmpty(questionID)){
                questionStartIndex = Array.IndexOf(survey.questions, questionID);
                questionCount = questionStartIndex + 1;
            }

            var surveyAnswers = new List<SurveyAnswer>();
            for(var i = questionStartIndex; i < questionCount; i++) {
                // A previous rating of 0 means there is no earlier score, and the UpdateRatingUI
                // and GetResponseText checks treat it that way.
                previousRating = previousSurveyResults?.GetScoreByID(survey.questions[i]) ?? 0;
                
                //Check if previously rated
                var previouslyRated = previousSurveyResults != null && previousSurveyResults.results.Count > 0 &&
                                      previousSurveyResults.results.FindIndex(r => r.questionID == survey.questions[i]) > -1;
                
                //Setup question dynamic text and populate the score buttons
                PopulateQuestion(survey.questions.Length, i, survey.ID, survey.questions[i], previouslyRated);
                
                //Animates the first question in, further ones will do it smoothly
                if(i == questionStartIndex) {
                    yield return ShowCR();
                }
                
                surveyAnimator?.SetBool(questionHash, true);
                
                //Prefill rating, we need three states in the UI
                //Previous rating, highlight the score we previously selected
                //Current selected rating, fill up to the click position
                //The final selected rating position
                if(fillRating || compareWithLastRating) {
                    UpdateRatingUI(0, 0, previousRating);
                }

                // Per-question reset that opens input again; RatingClicked and
                // UserSelectConfirmationCR close it.
                newRating = -1;
                userConfirmed = false;
                lockClicks = false;
                canvasGroup.interactable = true;

                //We wait until the user has confirmed their choice using the CONTINUE button
                yield return new WaitWhile(() => !userConfirmed && !userSelectedSkip);

                // A skip leaves the loop before the result is added, so the skipped question is
                // neither saved nor reported.
                if(userSelectedSkip) {
                    break;
                }

                //Lets save the result before we change animations
                surveyResults.results.Add(new SurveyResult() { questionID = survey.questions[i], rating = newRating });

                var ratedEvent = new ReportingEvents.RatedEvent()
                {
                    questionID = survey.questions[i],
                    rating = newRating,
                    min = survey.minScore,
                    max = survey.maxScore,
                    text = Localisation.GetText($"{survey.ID}/{survey.questions[i]}/question")
                };
                var ratedEventJson = JsonConvert.SerializeObject(ratedEvent);

                // Saved after every question rather than at the end, so the answers given so far
                // are kept even if the survey is left halfway.
                UpdateSurveyResults(surveyResults);

                ReportingManager.Handler.PostEvent(ReportingEvents.Verbs.Rated, survey.ID, ratedEventJson, null, delegate (IReporting.ResultCode res){});

                yield return new WaitForSeconds(0.5f);

                //Check if new rating is high/good and not first time playing this event/scenario
                var userScoredWell = newRating == survey.maxScore || (previousRating > 0 && newRating > previousRating);
                var playOneTimeSound = showPerfectScoreResponse && userScoredWell && previouslyRated;
                if(playOneTimeSound) {
                    AudioController.Instance?.PlayUI(UISounds.AchievementMinor);
                }

                //Animate Response if allowed
                var response = GetResponseText(survey.ID, previousRating, newRating, showPerfectScoreResponse);
                if(showResponses && !string.IsNullOrEmpty(response)) {
                    TextUtils.SetText(gameObject, "Response", response);
                    surveyAnimator?.SetBool(responseHash, true);
                    yield return new WaitForSeconds(1.5f);
                }

                surveyAnimator?.SetBool(questionHash, false);

                if(showResponses) {
                    surveyAnimator?.SetBool(responseHash, false);
                }

                // Hides both fills and pulls the current fill back before the next question is
                // filled in.
                if(ratingFillParent != null) {
                    previousFill.GetComponent<Image>().enabled = false;
                    currentFill.GetComponent<Image>().enabled = false;
                    currentFill.offsetMax = new Vector2(-420, currentFill.offsetMax.y);
                }
                
                //Save survey answers
                surveyAnswers.Add(new SurveyAnswer(survey.questions[i], newRating));
                BSLogger.Log($"User rated {newRating} in survey {survey.ID}", BSLogger.LogClassification.Step);
                    
                yield return new WaitForSeconds(0.3f);
            }    
            
            yield return HideCR();
        }

        /// <summary>
        /// Prepares the dialog for a survey: it registers for commands, loads the stored results,
        /// disables input, finds any text and holder references not yet set, and rebuilds the score
        /// buttons. Run calls it first, and the other methods depend on the fields it sets.
        /// </summary>
        private void Init(Survey survey)
        {
            commandReceiver = this;
            commandReceiver.RegisterCommandReceiver();
            
            // The session state holds a JSON list of SurveyResults; if it is empty the list starts
            // empty, so nothing counts as previously rated.
            var serialisedSurveys = ScenarioManager.Instance.currentSession.GetState("SURVEYS");

            surveys = new List<SurveyResults>();
            if(!string.IsNullOrEmpty(serialisedSurveys)) {
                surveys = JsonConvert.DeserializeObject<List<SurveyResults>>(serialisedSurveys);
            }
                
            canvasGroup = GetComponent<CanvasGroup>();
            // Input stays off until Run has shown the first question.
            canvasGroup.interactable = false;
            userSelectedSkip = false;

            if(!rangeHighText) {
                rangeHighText = Scenegraph.GetComponentInChild<TextMeshProUGUI>(gameObject, "RangeHigh");
            }
                
            if(!rangeLowText) {
                rangeLowText = Scenegraph.GetComponentInChild<TextMeshProUGUI>(gameObject, "RangeLow");
            }
                
            if(!questionText) {
                questionText = Scenegraph.GetComponentInChild<TextMeshProUGUI>(gameObject, "QuestionText");
            }

            if(!titleText) {
                titleText = Scenegraph.GetComponentInChild<TextMeshProUGUI>(gameObject, "Title");
            }
                
            if(!legendText) {
                legendText = Scenegraph.GetComponentInChild<TextMeshProUGUI>(gameObject, "Legend");
            }

            if(!instructionsText) {
                instructionsText = Scenegraph.GetComponentInChild<TextMeshProUGUI>(gameObject, "Instructions");
            }

            if(!delimiterHolder) {
                delimiterHolder = Scenegraph.FindInChildren(transform, "DelimiterHolder")?.gameObject;
            }

            if(AppSettings.Features.VR && gameObject.GetComponent<CurvedUI.CurvedUISettings>()) {
                var curvedUI = gameObject.GetComponent<CurvedUI.CurvedUISettings>();
                // The curve angle comes from the panel width: a 1200-wide rect gives an angle of
                // 120.
                curvedUI.Angle = Mathf.RoundToInt(curvedUI.GetComponent<RectTransform>().rect.width / 10);
                curvedUI.Quality = 3;
                curvedUI.AddEffectToChildren();
            }

            // Buttons from an earlier Init are replaced with new ones, while skip
            // listeners are added each time.
            PopulateScoreButtons(survey);
        }

        /// <summary>
        /// Undoes the command registration made in Init, so a destroyed dialog stops getting
        /// ScoreUp and ScoreDown.
        /// </summary>
        private void OnDestroy()
        {
            commandReceiver?.UnregisterCommandReceiver();
        }

        /// <summary>
        /// Finds the button row and fill references, sizes the row's padding, removes the old
        /// buttons and creates one button for each score from minScore to maxScore. Each button's
        /// click passes its own score to RatingClicked.
        /// </summary>
        private void PopulateScoreButtons(Survey survey)
        {
            if(!ratingButtonsParent) {
                ratingButtonsParent = Scenegraph.FindInChildren(transform, "Options");
            }

            if(!ratingFillParent) {
                ratingFillParent = Scenegraph.FindInChildren(transform, "OptionsFillGroup");
            }

            if(ratingFillParent) {
                previousFill = ratingFillParent.GetChild(0).gameObject.GetComponent<RectTransform>();
            }

            if(ratingFillParent) {
                currentFill = ratingFillParent.GetChild(1).gameObject.GetComponent<RectTransform>();
            }

            if(ratingFillParent) {
                fillFullLength = currentFill.parent.GetComponent<RectTransform>().sizeDelta.x;
            }

            // Number of buttons, with both ends included: a 1 to 5 survey gives 5.
            scoreButtonsCount = (survey.maxScore - survey.minScore) + 1;

            //Layout spacing, scale spacing and padding to fit the ratings
            var layoutGroup = ratingButtonsParent.GetComponent<HorizontalLayoutGroup>();
            if(layoutGroup) {
                // Negative padding pulls the row out so the buttons spread to fit, then 10 is
                // added. For example, a row 600 wide with five 50-wide buttons gives (600 - 250) /
                // 4 / -2 + 10 = -33.75, which the cast cuts to -33.
                layoutGroup.padding.left = layoutGroup.padding.right = (int) (((ratingButtonsParent.GetComponent<RectTransform>().sizeDelta.x -
                                                                                (scoreButtonPrefab.GetComponent<RectTransform>().sizeDelta.x * scoreButtonsCount)) /
                                                                               (scoreButtonsCount - 1) /
                                                                               -2f) +
                                                                              10);    
            }

            foreach(var oldButton in scoringButtons) {
                if(oldButton) {
                    // Destroy only takes effect at the end of the frame, so the old buttons are
                    // unparented first. This keeps them out of the layout and out of the
                    // childCount and GetChild indexes that UpdateRatingUI uses.
                    oldButton.transform.SetParent(null, false);
                    Destroy(oldButton.gameObject);
                }
            }
            scoringButtons.Clear();

            for(var i = survey.minScore; i<= survey.maxScore; i++) {
                // A copy made on each pass, so each listener captures its own score rather than
                // the final loop value.
                var buttonCount = i;
                var button = Instantiate(scoreButtonPrefab, ratingButtonsParent).GetComponent<Button>();
                var t = button.GetComponentInChildren<TextMeshProUGUI>();
                
                if(t) {
                    t.SetText($"{i}");
                }
                
                button.onClick.AddListener(() => RatingClicked(buttonCount));
                scoringButtons.Add(button);

                // Each button's speech key is its score, so saying a number picks that rating.
                button.GetComponent<BSButton>().UpdateSpeechKey(i.ToString());
            }

            skipButton?.gameObject.SetActive(survey.skippable);
            skipButton?.onClick.AddListener(() =>
            {
                userSelectedSkip = true;
            });
        }

        /// <summary>
        /// Fills in the localised texts for one question from keys built from the survey ID and
        /// question ID. It then sets the question counter and the legend, draws the starting rating
        /// state, and notifies OnQuestionPopulated with the question index.
        /// </summary>
        private void PopulateQuestion(int surveyLength, int currentQuestionCount, string surveyID, string questionID, bool showLegend = false)
        {
            var textID = $"{surveyID}/{questionID}";
            if(rangeHighText) {
                rangeHighText.text = Localisation.GetText($"{textID}/highvaluetext");
            }
                
            if(rangeLowText) {
                rangeLowText.text = Localisation.GetText($"{textID}/lowvaluetext");
            }
                
            if(questionText) {
                questionText.text = Localisation.GetText($"{textID}/question");
            }
                
            if(titleText) {
                titleText.text = Localisation.GetText($"{textID}/header");
            }

            if(instructionsText) {
                instructionsText.text = Localisation.GetText($"{surveyID}/instructions");
            }

            if(delimiterHolder) {
                SetupQuestionCounter(currentQuestionCount, surveyLength);
            }   

            if(legendText) {
                legendText.gameObject.SetActive(showLegend);
            }

            if(fillRating || compareWithLastRating) {
                UpdateRatingUI(0, 0, previousRating);
            }
            else {
                UpdateRatingUI(0, 0);
            }

            OnQuestionPopulated?.Invoke(currentQuestionCount);
        }

        /// <summary>
        /// Picks a localised response key from how the new rating compares with the earlier one.
        /// Random.Range(1, 4) with ints gives 1, 2 or 3, so each case has three variants. For
        /// example, previous 3 and new 4 gives "&lt;id&gt;/higherScore2" or a sibling. With no
        /// earlier rating, a score above 3 gives highScore and anything else gives lowScore.
        /// </summary>
        private static string GetResponseText(string surveyID, int previousRating, int newRating, bool perfectScore)
        {
            var res = "";
            if(perfectScore && newRating == 5) {
                res = $"{surveyID}/perfectScore";
            }
            else if(previousRating > 0) {
                if(newRating > previousRating) {
                    res = $"{surveyID}/higherScore" + (UnityEngine.Random.Range(1, 4).ToString());
                }

                if(newRating < previousRating) {
                    res = $"{surveyID}/lowerScore" + (UnityEngine.Random.Range(1, 4).ToString());
                }

                if(newRating == previousRating) {
                    res = $"{surveyID}/sameScore" + (UnityEngine.Random.Range(1, 4).ToString());
                }
            } else if(newRating > 3) {
                res = $"{surveyID}/highScore" + (UnityEngine.Random.Range(1, 4).ToString());
            }
            else {
                res = $"{surveyID}/lowScore" + (UnityEngine.Random.Range(1, 4).ToString());
            }
            
            return Localisation.GetText(res);
        }

        /// <summary>
        /// Records a picked score while input is open and turns on the continue button. Both button
        /// clicks and the ScoreUp and ScoreDown commands go through here.
        /// </summary>
        public void RatingClicked(int i)
        {
            if(lockClicks) {
                return;
            }
            
            newRating = i;
            if(fillRating || compareWithLastRating) {
                UpdateRatingUI(i, newRating, previousRating);
            }

            continueButton.interactable = true;
        }

        public override void ButtonClicked(int option)
        {
            selectedOption = newRating;
        }

        /// <summary>
        /// Draws the rating row. It shows the earlier-rating fill up to the previous score's
        /// button, fires one Animator trigger per button (Highlighted for the earlier score, then
        /// Selected for the clicked score and Normal for the others), and tweens the current fill.
        /// Ratings map to child index rating minus one, so rating 1 is the first button created.
        /// </summary>
        private void UpdateRatingUI(int currentRating, int clickedRating, int previousRating = 0)
        {
            if(previousRating != 0 && ratingFillParent != null) {
                previousFill.GetComponent<Image>().enabled = true;
                var previousFillAnchor = ratingButtonsParent.GetChild(previousRating - 1).gameObject
                                                            .GetComponent<RectTransform>();
                // Sets the right edge so the fill ends at the centre of the earlier score's
                // button. For example, a fill length of 500, a button x of 150, a width of 40 and
                // a fill x of 0 give -(500 - 150 - 20 - 0) = -330.
                previousFill.offsetMax = new Vector2((-(fillFullLength - previousFillAnchor.anchoredPosition.x - (previousFillAnchor.rect.width) / 2f - previousFill.anchoredPosition.x)),
                                                      previousFill.offsetMax.y);
            }

            for(var i = 0; i < ratingButtonsParent.childCount; i++) {
                var next = ratingButtonsParent.GetChild(i).gameObject;
                var ratingAnimator = next.GetComponent<Animator>();
                var rect = next.GetComponent<RectTransform>();

                if(i == previousRating - 1) {
                    ratingAnimator.SetTrigger(highlightedHash);
                }

                if(i == clickedRating - 1) {
                    ratingAnimator.SetTrigger(selectedHash);
                } else {
                    ratingAnimator.SetTrigger(normalHash);
                }

                //Eg. if survey 3 and i (0) is < 3, fill this rating
                if(i < currentRating && ratingFillParent != null) {
                    currentFill.GetComponent<Image>().enabled = true;
                    //Calculate current item from the parent. Take the size of the parent and see how much of the sizeDelta of the fill it encompasses, then move our current fill to that position.
                    currentFill.DOSizeDelta(new Vector2((-(fillFullLength - rect.anchoredPosition.x - rect.rect.width / 2f)), currentFill.sizeDelta.y), 0.1f);
                }
            }
        }

        private IEnumerator AnimateFillRatingCR(int currentRating)
        {
            for(var i = 1; i <= currentRating; i++) {
                UpdateRatingUI(i, currentRating, previousRating);
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Replaces the stored entry with the same id and groupID, or adds one if there is none. It
        /// then writes the whole list back to session state and saves the session to local storage.
        /// </summary>
        private void UpdateSurveyResults(SurveyResults surveyResults)
        {
            var index = surveys.FindIndex(s => s.id == surveyResults.id && s.groupID == surveyResults.groupID);

            if(index >= 0) {
                surveys[index] = surveyResults;
            }
            else {
                surveys.Add(surveyResults);
            }

            var serialised = JsonConvert.SerializeObject(surveys);

            ScenarioManager.Instance.currentSession.SetState("SURVEYS", serialised);
            ScenarioManager.Instance.SaveCurrentSessionToLocalStorage();
        }

        /// <summary>
        /// Builds a result for the current survey from stored entries that share its group but have
        /// a different survey ID. Those entries are passed to Overwrite in list order, so a survey
        /// is compared with its group siblings and not with itself.
        /// </summary>
        public SurveyResults GetPreviousSurveyResults()
        {
            var result = new SurveyResults(currentSurvey);
            
            if(surveys != null && surveys.Count > 0) {
                foreach(var r in surveys) {
                    if(r != null && r.groupID == currentSurvey.GroupID && r.id != currentSurvey.ID) {
                        result.Overwrite(r);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Shows one delimiter for each question, with the current one in the highlight colour, and
        /// hides the holder when there is only one question. For example, 3 questions and 5
        /// delimiters leave the last two hidden.
        /// </summary>
        private void SetupQuestionCounter(int currentQuestion, int surveyLength)
        {
            for(var i = 0; i < delimiterHolder.transform.childCount; i++) {
                var delimiter = delimiterHolder.transform.GetChild(i).GetComponent<Image>();
                
                //We have a question counter per question, if we are less than how many we are asking then show them
                delimiter.gameObject.SetActive(i < surveyLength);
                
                //Highlight the current question
                delimiter.color = i == currentQuestion ? delimiterHighlightColor : delimiterNormalColor;
            }
            
            //Dont show counter if we only have 1 question
            delimiterHolder.gameObject.SetActive(surveyLength > 1);
        }

        /// <summary>
        /// Bound to the continue button. It does nothing until a real score (above 0) has been
        /// picked.
        /// </summary>
        public void UserSelectConfirmation()
        {
            if(newRating > 0) {
                StartCoroutine(UserSelectConfirmationCR());
            }
        }

        /// <summary>
        /// Waits 0.2 s, then sets userConfirmed, which lets Run's wait finish, and locks input
        /// until the next question opens it again.
        /// </summary>
        public IEnumerator UserSelectConfirmationCR()
        {
            //Add a slight delay to tween the fill on rating up 
            yield return new WaitForSeconds(0.2f);
            userConfirmed = true;
            lockClicks = true;
            canvasGroup.interactable = false;
            continueButton.interactable = false;
            OnRatingPressed?.Invoke(newRating);
        }

        private IEnumerator ForceRebuildUI()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(ratingButtonsParent.GetComponent<RectTransform>());
            yield return new WaitForEndOfFrame();
        }

        public void Update()
        {
        }

        /// <summary>
        /// Moves the picked score up or down, clamped to 1 through the button count. Because
        /// newRating starts at -1, ScoreUp first gives Clamp(0, 1, 5) = 1 and ScoreDown also gives
        /// 1.
        /// </summary>
        public void Invoke(Command command)
        {
            switch(command) {
                case Command.ScoreUp:
                    int n = Mathf.Clamp(newRating + 1, 1, scoreButtonsCount);
                    RatingClicked(n);
                    break;
                case Command.ScoreDown:
                    int x = Mathf.Clamp(newRating - 1, 1, scoreButtonsCount);
                    RatingClicked(x);
                    break;
                default: break;
            }
        }
    }
}
