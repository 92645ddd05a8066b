/*
 * Shows scenario slides on a world-space screen. SetCommand looks up a slide trigger by ID. It can
 * fire an Animator trigger or a reset, and then ChangeScreenSlide instantiates or reuses the slide
 * prefab under the canvas holder. After that it sets the background material, fills the texts from
 * localisation with session states substituted, and plays the slide announcement. SetUI adopts a
 * given canvas as the slide instead. RestoreDisplay switches the screen off and destroys the
 * slide.
 */
using UnityEngine;
using Mibeza;
using Mibeza.UI;
using TMPro;
using UnityEngine.Serialization;
using Mibeza.Utility;
using Avatar = Mibeza.Avatars.Avatar;

public class WorldSpaceDisplayScreen : ScriptTarget
{
    [FormerlySerializedAs("canvas")]
    [SerializeField] Canvas canvasHolder;
    [SerializeField] Renderer displayRenderer;
    [SerializeField] Material tvScreenOff;
    [SerializeField] Material tvSlide;
    [SerializeField] Material blackBackground;
    
    [SerializeField] bool allowDefaultSlide = true;
    public GameObject Slide => slide;

    [SerializeField] TMP_Text canvasText;

    [SerializeField] bool appearableTV = false;
    
    /// <summary>
    /// Written to the canvas sortingOrder each time a slide is shown.
    /// </summary>
    [SerializeField] int canvasSortingLayer = -3;

    /// <summary>
    /// Private and only ever set to true in this class, so the automatic "appear" trigger fires at
    /// most once per component.
    /// </summary>
    bool tvShowing = false;
    
    Color emissionColor = Color.white;
    static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
    
    /// <summary>
    /// The prefab, or adopted canvas, that the current slide came from. ChangeScreenSlide compares
    /// it to decide whether to reuse the existing slide.
    /// </summary>
    GameObject currentSlideTemplateObj = null;
    private GameObject slide = null;
    private ScenarioManager scenarioManager;
    
    private TextMeshProUGUI[] textElements;

    /// <summary>
    /// Reparents the canvas under the holder and resets its local transform. It sets its anchors to
    /// 0..1 with zero offsets so it fills the holder. It then records the canvas as the current
    /// slide and shows the black background.
    /// </summary>
    public void SetUI(Canvas uiCanvas)
    {
        var worldSpaceCanvasTransform = uiCanvas.GetComponent<RectTransform>();
        
        worldSpaceCanvasTransform.SetParent(canvasHolder.transform);
        worldSpaceCanvasTransform.localPosition = Vector3.zero;
        worldSpaceCanvasTransform.localRotation = Quaternion.identity;
        worldSpaceCanvasTransform.localScale = Vector3.one;
        worldSpaceCanvasTransform.anchoredPosition = Vector2.zero;
        worldSpaceCanvasTransform.offsetMax = Vector2.zero;
        worldSpaceCanvasTransform.offsetMin = Vector2.zero;
        worldSpaceCanvasTransform.anchorMax = Vector2.one;
        worldSpaceCanvasTransform.anchorMin = Vector2.zero;

        currentSlideTemplateObj = slide = uiCanvas.gameObject;
        ClearDisplayForSlide(false);
    }

    /// <summary>
    /// Does nothing without a renderer. true selects the slide material and false the black
    /// background.
    /// </summary>
    public void ClearDisplayForSlide(bool tvSlideBackground = true)
    {
        if (displayRenderer == null)
        {
            return;
        }
        if (tvSlideBackground)
        {
            displayRenderer.material = tvSlide;
            return;
        }
        displayRenderer.material = blackBackground;
    }
    
    /// <summary>
    /// The early return on a missing renderer also skips clearing the text and destroying the
    /// slide. Destroy is deferred to the end of the frame.
    /// </summary>
    public void RestoreDisplay()
    {
        if (displayRenderer == null)
        {
            return;
        }

        displayRenderer.material = tvScreenOff;
        if (canvasText != null)
        {
            canvasText.text = "";
        }
        else
        {
            Debug.LogWarning(name + " has a missing canvasText");
        }

        currentSlideTemplateObj = null;

        Destroy(slide);
    }

    /// <summary>
    /// Falls back to switching the screen off when the scenario has no default slide template or
    /// this screen disallows it. Otherwise it shows the default slide trigger.
    /// </summary>
    public void ResetDisplay()
    {
        scenarioManager = Singleton<ScenarioManager>.Instance;
        if (string.IsNullOrEmpty(scenarioManager.CurrentScenario.defaultSlideTemplate) || !allowDefaultSlide)
        {
            RestoreDisplay();
            return;
        }
        var defaultSlideTrigger = scenarioManager.CurrentScenario.slideBank.GetSlideTriggerByID(scenarioManager.CurrentScenario.defaultSlideTemplate);
        ChangeScreenSlide(defaultSlideTrigger);
    }
    
    /// <summary>
    /// The command is used as a slide trigger ID. "reset" goes to ResetDisplay and stops. Any other
    /// tvCommand is sent as an Animator trigger when an Animator is present.
    /// </summary>
    public override void SetCommand( string command )
    {
        scenarioManager = Singleton<ScenarioManager>.Instance;
        var slideTrigger = scenarioManager.CurrentScenario.slideBank.GetSlideTriggerByID(command);

        if (!string.IsNullOrEmpty(slideTrigger.tvCommand))
        {
            if (slideTrigger.tvCommand.Equals("reset"))
            {
                ResetDisplay();
                return;
            }
            
             gameObject.GetComponent<Animator>()?.SetTrigger(slideTrigger.tvCommand);

             if (slideTrigger.tvCommand == "appear")
             {
                 tvShowing = true;
             }
        }

        if (!tvShowing && appearableTV)
        {
            gameObject.GetComponent<Animator>()?.SetTrigger("appear");
            tvShowing = true;
        }

        ChangeScreenSlide(slideTrigger);
    }

    /// <summary>
    /// The slide background is set before the null-prefab check, so a trigger without a prefab
    /// still changes the screen material.
    /// </summary>
    private void ChangeScreenSlide(SlideBank.SlideTrigger slideTrigger)
    {
        ClearDisplayForSlide();

        if (slideTrigger.slidePrefab == null)
        {
            return;
        }

        // Same prefab as last time: reuses the direct child named "prefab" instead of making a new
        // instance.
        if (currentSlideTemplateObj == slideTrigger.slidePrefab)
        {
            slide = canvasHolder.transform.Find("prefab").gameObject;
        }
        else
        {
            var oldSlide = canvasHolder.transform.Find("prefab");
            if (oldSlide != null)
            {
                // Removed at once rather than at frame end, so the next Find("prefab") cannot
                // return the old child alongside the new one.
                DestroyImmediate(oldSlide.gameObject);
            }
            if (slide != null)
            {
                Destroy(slide);
            }
            slide = Instantiate(slideTrigger.slidePrefab, canvasHolder.transform, false);
            slide.name = "prefab";
            currentSlideTemplateObj = slideTrigger.slidePrefab;
        }

        slide.GetComponent<TVAnimationMaster>()?.StartAnimation(slideTrigger.animationID);

        var key = slideTrigger.localisationID.key;

        // The localisation key can itself hold placeholders, which are filled from the current
        // session's states before use.
        var t = Mustache.Replace(key, Singleton<ScenarioManager>.Instance.currentSession.GetStates());

        PopulateTexts(slide, t);

        canvasHolder.sortingOrder = canvasSortingLayer;

        Announcements.PlaySlideAnnouncement();
    }
    
    /// <summary>
    /// Acts on the text elements cached by the last PopulateTexts call, including inactive ones.
    /// </summary>
    public void SearchAndReplaceTextOnScreen(string match, string replacement)
    {
        foreach (var text in textElements)
        {
            text.text = text.text.Replace(match, replacement);
        }
    }

    /// <summary>
    /// Each text's ID is translationID/name; for example "intro" and a text named "Title" give
    /// "intro/Title". If that ID has no text, an element still named "Text (TMP)" takes the text
    /// for translationID itself, and any other element is logged. Smart text receivers get their ID
    /// built the same way.
    /// </summary>
    public void PopulateTexts(GameObject go, string translationID)
    {
        textElements = go.GetComponentsInChildren<TextMeshProUGUI>(true);
        foreach (var text in textElements)
        {
            string id = translationID + "/" + text.name;
            if (!string.IsNullOrEmpty(Localisation.GetText(id, true)))
            {
                text.text = Mustache.Replace(Localisation.GetText(id, true), Singleton<ScenarioManager>.Instance.currentSession.GetStates());
            }
            else if (text.gameObject.name == "Text (TMP)")
            {
                var newTranslationID = Localisation.GetText(translationID, true);
                if (!string.IsNullOrEmpty(newTranslationID))
                {
                    text.text = Mustache.Replace(newTranslationID, Singleton<ScenarioManager>.Instance.currentSession.GetStates());
                }
            }
            else
            {
                BSLogger.Log("Slide text missing localisation " + id, BSLogger.LogClassification.Info);
            }
        }

        var textReceivers = go.GetComponentsInChildren<ISmartTextReceiver>(true);
        foreach (var textReceiver in textReceivers)
        {
            var textReceiverID = translationID + "/" + textReceiver.GetName();
            textReceiver.Set(textReceiverID);
        }
    }
}
