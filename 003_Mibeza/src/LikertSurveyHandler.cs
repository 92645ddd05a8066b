/*
 * Records Likert answers for the required SurveyUI and highlights the chosen scoring button. Each
 * rating the SurveyUI reports is added to the current survey's results. Each button click puts the
 * pressed sprite on the clicked image and the plain sprite back on the previous one.
 */
using Mibeza.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using Button = UnityEngine.UI.Button;

[RequireComponent(typeof(SurveyUI))]
public class LikertSurveyHandler : MonoBehaviour
{
    [SerializeField]
    private Sprite pressedSprite;
    [SerializeField]
    private Sprite notPressedSprite;
    private Image prevImage;
    private SurveyUI surveyUI;



    private void Start()
    {
        surveyUI = GetComponent<SurveyUI>();
        surveyUI.OnRatingPressed += RecordRating;

        foreach (Button button in surveyUI.scoringButtons)
        {
            button.onClick.AddListener(() => RatingSelected(button.GetComponent<Image>()));
        }
    }

    private void OnEnable()
    {
        // The first subscription happens in Start; this re-adds it after a disable.
        if (surveyUI != null)
        {
            surveyUI.OnRatingPressed += RecordRating;
        }
    }

    private void OnDisable()
    {
        // Removed on disable; OnEnable adds RecordRating back when re-enabled.
        surveyUI.OnRatingPressed -= RecordRating;
    }

    private void RecordRating(int rating)
    {
        // Stores ratings zero-based: a 1–5 scale is saved as 0–4.
        surveyUI.currentSurvey.results.Add(rating - 1);
    }

    public void RatingSelected(Image image)
    {
        if (prevImage != null)
        {
            prevImage.overrideSprite = notPressedSprite;
        }

        image.overrideSprite = pressedSprite;
        // Remembers the highlighted image so the next selection can reset it, which keeps only one
        // button shown as pressed.
        prevImage = image;
    }
}
