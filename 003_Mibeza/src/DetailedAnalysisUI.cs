/*
 * Runs the detailed analysis dialog: a home view with one button per configured analysis panel,
 * each button opening its panel. RunCR shows the home view, sets the header from analysisData and
 * builds panels and buttons from analysisUIConfig. It then waits for the user's selection and
 * hides after a short pause. Both data fields must be assigned before RunCR runs. Panels are
 * instantiated hidden under panelHolder from matching prefabs, and their back buttons return to
 * the home view, which hides every panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;
using DG.Tweening;
using Mibeza.Utility;
using Mibeza.Audio;
using System.Collections.Generic;
using System.Collections;
using Mibeza;
using System;

public class DetailedAnalysisUI : Mibeza.UI.DialogUI
{
    [Serializable]
    public class StateClass
    {
        public GameObject obj;
        public ScoreCriteriaType scoreCriteriaType;
        public List<GameObject> column = new List<GameObject>();

    }
    [HideInInspector] public AnalysisData analysisData;
    [HideInInspector] public AnalysisUIConfig analysisUIConfig;

    /// <summary>
    /// FormerlySerializedAs makes values saved under the name stateList load into panels.
    /// </summary>
    [FormerlySerializedAs("stateList")]
    [SerializeField] List<StateClass> panels = new List<StateClass>();
    public TMP_Text titleText;
    public TMP_Text descriptionText;

    public Button buttonPrefab;
    public Transform buttonParent;

   public GameObject homeState;
   public GameObject[] panelPrefabs;
   public Transform panelHolder;


    public override IEnumerator RunCR()
    {
        ChangeToHomeState();

        this.titleText.text = Localisation.GetText(analysisData.identifiable.ID + ANALYSIS_MAIN);
        this.descriptionText.text = Localisation.GetText(analysisData.identifiable.ID + ANALYSIS_TEXT);

        SetupPanelsAndButtons();

        // The dialog hides only after the selection wait ends and a further 0.3 second pause.
        yield return WaitForUserSelectionCR();

        yield return new WaitForSeconds(.3f);
        yield return HideCR();
    }

    void SetupPanelsAndButtons()
    {
        // Buttons from any earlier build are destroyed before new ones are created.
        buttonParent.DestroyChildren();

        foreach (AnalysisPanel panel in analysisUIConfig.analysisPanels)
        {
            IAnalysisPanel analysisPanel = null; 

            // Emotion and any unrecognised type log an error and get neither a panel nor a button.
            switch (panel.type)
            {
                case AnalysisPanelType.BodyLanguage:
                    analysisPanel = this.InstantiatePanel<BodyLanguagePanelUI>(panelHolder);
                    break;
                case AnalysisPanelType.EyeContact:
                    analysisPanel = this.InstantiatePanel<EyeContactPanelUI>(panelHolder);
                    break;
                case AnalysisPanelType.PhraseDetection:
                    analysisPanel = this.InstantiatePanel<PhraseDetectionPanelUI>(panelHolder);
                    break;
                case AnalysisPanelType.NameUse:
                    analysisPanel = this.InstantiatePanel<NameUsePanelUI>(panelHolder);
                    break;
                case AnalysisPanelType.Articulation:
                    analysisPanel = this.InstantiatePanel<ArticulationPanelUI>(panelHolder);
                    break;
                case AnalysisPanelType.Emotion:
                    Debug.LogError("Not implemented yet");
                    break;
                default:
                    Debug.LogError("No UI available for this type of analysis: " + panel.type.ToString());
                    break;
            }

            if (analysisPanel != null)
            {
                analysisPanel.Init(analysisData, panel, analysisUIConfig);
                // Each panel's back action returns to the home view, and false labels that button
                // Back.
                analysisPanel.SetCloseAction(ChangeToHomeState, false);
                // A UIWindow is optional; when present, its elements are set up after Init.
                var window = analysisPanel.gameObject.GetComponent<UIWindow>();
                window?.SetupUIElements();

                // The button is interactable only if the panel reported Ready during Init, so Init
                // must run first.
                CreatePanelButton(panel, analysisPanel.gameObject, analysisPanel.Ready, analysisPanel.Icon, analysisPanel.SelectedIcon);
            }
        }
    }

    void CreatePanelButton(AnalysisPanel panel, GameObject panelGameObject, bool enabled, Sprite icon, Sprite iconSelected)
    {
        GameObject go;

        go = Instantiate(buttonPrefab.gameObject, buttonParent).gameObject;
        go.GetComponentInChildren<TMP_Text>().text = Localisation.GetText(analysisUIConfig.ID + ANALYSIS_SUBSTRING + panel.GetId() + BUTTON_SUBSTRING);

        // Icon children named Image and ImageClicked are optional, and each is set only when
        // found.
        if(go.Find("Image") != null)
        {
            go.GetComponentInChild<Image>("Image").sprite = icon;
        }

        if (go.Find("ImageClicked") != null)
        {
            go.GetComponentInChild<Image>("ImageClicked").sprite = iconSelected;
        }
        go.GetComponent<Button>().interactable = enabled;

        GameObject panelGoCpy = panelGameObject;

        // Clicking plays the click sound and opens this button's panel after ChangeVisiblePanel's
        // half-second delay.
        go.GetComponent<Button>().onClick.AddListener(()=>{
            AudioController.Instance.PlayUI(UISounds.Click);  
            StartCoroutine(ChangeVisiblePanel(panelGoCpy));
        });


    }


    /// <summary>
    /// Returns the T from the first prefab in panelPrefabs that has one, instantiated inactive
    /// under parent. worldPositionStays is false, so the panel keeps its prefab layout. With no
    /// match it logs an error and returns null, which the caller skips.
    /// </summary>
    private T InstantiatePanel<T>(Transform parent) where T : class
    {
        foreach (GameObject panelPrefab in panelPrefabs)
        {
            if (panelPrefab.GetComponent<T>() != null)
            {
                GameObject go = Instantiate(panelPrefab, parent, false);
                go.SetActive(false);
                return go.GetComponent<T>();
            }
        }

        Debug.LogError(string.Format("Could not find a panel in the panelPrefabs with the component {0}", typeof(T)));
        return null;
    }



    public IEnumerator ChangeVisiblePanel(GameObject panelGameObject)
    {
        // Home is hidden only after the half second has passed; then the panel is activated and
        // faded in.
        yield return new WaitForSeconds(.5f);
        homeState.gameObject.SetActive(false);
        panelGameObject.SetActive(true);
        StartCoroutine(FadeIn(panelGameObject));
    }

    public void ChangeToHomeState()
    {
        // Every child of panelHolder is deactivated, whichever panel was open.
        for (int i = 0; i < panelHolder.transform.childCount; i++)
        {
            panelHolder.transform.GetChild(i).gameObject.SetActive(false);
        }
        homeState.SetActive(true);
        AudioController.Instance.PlayUI(UISounds.Click);
    }

    public void AssignContinueState()
    {
        ButtonClicked(0);
        AudioController.Instance.PlayUI(UISounds.Click);
        StartCoroutine(FadeIn(homeState));
    }

    IEnumerator FadeIn(GameObject obj)
    {
        // The object needs a CanvasGroup. Alpha is reset to 0 so the DOTween fade always runs from
        // transparent to opaque over 0.5 seconds, and the coroutine lasts as long as the tween.
        obj.GetComponent<CanvasGroup>().alpha = 0; 
        obj.GetComponent<CanvasGroup>().DOFade(1, 0.5f);
        yield return new WaitForSeconds(0.5f);
    }

    private const string ANALYSIS_MAIN = "/analysisMain/header";
    private const string ANALYSIS_TEXT = "/analysisMain/text";
    private const string ANALYSIS_SUBSTRING = "/analysis/";
    private const string BUTTON_SUBSTRING = "/button";
}
