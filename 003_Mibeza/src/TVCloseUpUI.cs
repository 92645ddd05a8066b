using System;
using Mibeza;
using Mibeza.UI;
using Mibeza.Utility;
using CurvedUI;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A prefab wrapper for the slide to display in a TV Close Up ritual
/// </summary>
public class TVCloseUpUI : DialogUI
{
    [Header("Buttons")]
    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button readButton;

    [Header("Slide Objects")]
    [SerializeField]
    private RectTransform slideParent;

    [Header("Backgrounds")]
    [SerializeField]
    private Image background;
    [SerializeField]
    private Sprite defaultBackground;
    [SerializeField]
    private Sprite whiteboardBackground;

    public Action OnCloseComplete;

    private GameObject currentSlideObject;
    private string latestSlideID;
    private string latestSlideTVID;
    private SlideBank.SlideTrigger slide;

    //Paths to the slide prefab and its holder on the slide receiver
    private const string TV_SLIDE_PREFAB_PATH = "HolderCanvas/prefab";
    private const string TV_SLIDE_HOLDER_PATH = "HolderCanvas";

    private const string SCREEN_READER_DESCRIPTION_ILOC_ID = "/screenReader";

    //Border around the slide object
    private const float BORDER = 160f;

    private void Start()
    {
        closeButton.onClick.AddListener(() =>
        {
            Hide(OnCloseComplete);
        });

        readButton.onClick.AddListener(() =>
        {
            ReadSlideDescription();
        });
    }

    /// <summary>
    /// Initialise the dialog and define the action to take once closed
    /// </summary>
    /// <param name="_OnCloseComplete">Action to take once dialog is closed</param>
    public void Init(Action _OnCloseComplete = null)
    {
        OnCloseComplete = _OnCloseComplete;

        UpdateReadButtonState();

        Show();
    }

    public override void Show(Action onComplete = null)
    {
        // CurvedUI components are removed before setup so the slide shows on a flat panel.
        var curvedSettings = GetComponent<CurvedUISettings>();
        if (curvedSettings != null)
        {
            curvedSettings.RemoveCurvedUIComponents();
        }

        SetupTVCloseUp();

        base.Show();
    }

    public override void Hide(Action onComplete = null)
    {
        CloseTVCloseUp();

        base.Hide(onComplete);
    }

    /// <summary>
    /// Disable / Enable the screen reader button depending on if the setting is active
    /// </summary>
    private void UpdateReadButtonState()
    {
        readButton.gameObject.SetActive(ConfigManager.GetBool("screenReader"));
    }

    /// <summary>
    /// Update background, scale and animation should it be required
    /// </summary>
    private void SetupTVCloseUp()
    {
        try
        {
            //Get the latest slide ID or the updated overridden slide ID (if more than 1 slide is needed)
            if (!string.IsNullOrEmpty(TriggerManager.latestSlideID))
            {
                latestSlideID = TriggerManager.latestSlideID;
            }

            slide = Singleton<ScenarioManager>.Instance.CurrentScenario.slideBank.GetSlideTriggerByID(latestSlideID);
            latestSlideTVID = slide.slideRecieverID;

            var slideReceiever = ScriptTarget.Find(latestSlideTVID);

            //Update background depending on the slide receiver
            background.sprite = string.Compare(latestSlideTVID, "Whiteboard", System.StringComparison.OrdinalIgnoreCase) == 0 ? whiteboardBackground : defaultBackground;

            // A per-slide background takes precedence over the receiver-based choice.
            if (slide.focusBackgroundOverride != null)
            {
                background.sprite = slide.focusBackgroundOverride;
            }

            //Slide to disable / enable
            var slidePrefab = slideReceiever.transform.Find(TV_SLIDE_PREFAB_PATH);
            var tvSlideHolder = slideReceiever.transform.Find(TV_SLIDE_HOLDER_PATH).GetComponent<RectTransform>();

            //Populate size
            slideParent.sizeDelta = tvSlideHolder.sizeDelta;

            //Calculate mask size
            if (slide.isVertical)
            {
                // Vertical slides are rotated 90 degrees, so width and height swap in the size
                // below.
                slideParent.Rotate(new Vector3(0, 0, 90));
                // Example: a 1600 by 900 holder gives a 1060 by 1760 dialog.
                GetComponent<RectTransform>().sizeDelta = new Vector2(tvSlideHolder.sizeDelta.y + BORDER, tvSlideHolder.sizeDelta.x + BORDER);
            }
            else
            {
                GetComponent<RectTransform>().sizeDelta = new Vector2(tvSlideHolder.sizeDelta.x + BORDER, tvSlideHolder.sizeDelta.y + BORDER);
            }

            //View the slide object in 2D UI mode
            var slideAnimators = slidePrefab.GetComponentsInChildren<Animator>();

            foreach (var animator in slideAnimators)
            {
                // Keeping state on disable lets the slide resume where it was when the animators
                // are turned on again in CloseTVCloseUp.
                animator.keepAnimatorStateOnDisable = true;
                animator.enabled = false;
            }

            // The slide prefab is moved, not copied, so it must be returned to its receiver on
            // close.
            slidePrefab.SetParent(slideParent, false);
            currentSlideObject = slidePrefab.gameObject;

            UpdateReadButtonState();
        }
        catch (Exception ex)
        {
            Debug.LogError("Error setting up TV close up: " + ex.Message + " " + ex.StackTrace);
        }
    }

    private void CloseTVCloseUp()
    {
        try
        {
            //Return slide prefab to it's original parent and reset the UI
            var reciever = ScriptTarget.Find(latestSlideTVID);

            // Undoes the rotation applied in SetupTVCloseUp; both must stay in step or the panel
            // drifts by 90 degrees each open.
            if (slide.isVertical)
            {
                slideParent.Rotate(new Vector3(0, 0, -90));
            }

            //Return slide to TV parent and re-enable playback for animated videos
            currentSlideObject.transform.SetParent(reciever.transform.Find(TV_SLIDE_HOLDER_PATH), false);

            var slideAnimators = currentSlideObject.GetComponentsInChildren<Animator>();
            foreach (var animator in slideAnimators)
            {
                animator.keepAnimatorStateOnDisable = false;
                animator.enabled = true;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Error closing TV close up: " + ex.Message);
        }
    }

    /// <summary>
    /// Checks for a screen reader description and attempts to play it
    /// </summary>
    private async void ReadSlideDescription()
    {
        var screenReader = FindObjectOfType<ScreenReaderManager>();
        if (screenReader == null || slide == null)
        {
            return;
        }

        //If the current object has a custom slide description script, use that.
        var slideTarget = currentSlideObject.GetComponent<ScreenReaderSlideDescriptionOverride>();
        if (slideTarget != null)
        {
            // An override script replaces the default description completely.
            slideTarget.PlaySlideDescription(slide.ID);
            return;
        }

        //Otherwise, read out all of the default screen reader descriptions
        var iLocID = $"{slide.localisationID.key}{SCREEN_READER_DESCRIPTION_ILOC_ID}";
        var translation = LocalizationManager.GetTranslation(iLocID);

        //Check for a single screen reader description
        if (string.IsNullOrEmpty(translation) == false)
        {
            screenReader.RequestAudioClipPlay(
                Singleton<ScenarioManager>.Instance.CurrentScenario.screenReaderBank,
                iLocID,
                LocalizationManager.CurrentLanguageCode);
        }
        //Check for multiple descriptions
        else
        {
            var idList = Localisation.GetIDSThatContainSuffix(Singleton<ScenarioManager>.Instance.CurrentScenario, slide.localisationID.key);

            if (idList != null && idList.Count > 0)
            {
                for (var i = 0; i < idList.Count; i++)
                {
                    // Played one after another; the last argument is true only for the first clip.
                    await screenReader.RequestAudioClipPlay(
                        Singleton<ScenarioManager>.Instance.CurrentScenario.screenReaderBank,
                        idList[i],
                        LocalizationManager.CurrentLanguageCode,
                        i == 0);
                }
            }
        }
    }
}
