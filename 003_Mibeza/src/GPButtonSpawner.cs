using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using Mibeza.Utility;
using TMPro;

/// <summary>
/// Spawns one button per button ID of the parent GenericPopupSequence and reports the first
/// selection.
/// </summary>
public class GPButtonSpawner : MonoBehaviour
{
    #region Public

    public GameObject buttonPrefab;
    public Transform buttonParent;
    public bool shouldRemoveExistingButtons = true;

    public System.Action OnSpawnComplete;
    public System.Action<int> OnButtonSelected;

    public bool useSecondaryButtons = false;
    public GameObject secondaryButtonPrefab;

    public string continueID;
    public bool reparentContinue = false;
    public Transform continueButtonParent;

    [HideInInspector] public List<Button> spawnedButtons = new List<Button>();

    [HideInInspector] public int buttonsSpawnDelay;

    [HideInInspector] public bool enableButtonEvent = true;

    [HideInInspector] public GenericPopupSequence mainSequence;

    private bool hasButtonBeenPressed = false;

    #endregion

    void Awake()
    {
        // Done in Awake so placeholder children are gone before Init spawns new buttons.
        if (shouldRemoveExistingButtons)
            Scenegraph.DestroyChildren(buttonParent.transform);
    }

    void Start()
    {
        mainSequence = GetComponentInParent<GenericPopupSequence>();

        // The delay is whole seconds, since the field is an int.
        Invoke("Init", buttonsSpawnDelay);
    }

    public void Init()
    {
        // Resetting here lets each Init accept one new press.
        hasButtonBeenPressed = false;

        for (int i = 0; i < mainSequence.buttonIDs.Count; ++i)
        {
            GameObject prefabObj = buttonPrefab;

            // With secondary buttons enabled, every button except the continue one uses the
            // secondary prefab.
            if (useSecondaryButtons && mainSequence.buttonIDs[i] != continueID)
            {
                prefabObj = secondaryButtonPrefab;
            }

            Transform parentObj = buttonParent;

            if (reparentContinue && mainSequence.buttonIDs[i] == continueID)
            {
                parentObj = continueButtonParent;
            }

            // A copy of the index so each listener keeps its own number, not the loop's final
            // value.
            int buttonNumber = i;

            string localisedString = Localisation.GetText(mainSequence.localisationID + "/" + mainSequence.buttonIDs[i], true);

            //If the localisation ID is blank then don't show the button at all
            if(string.IsNullOrEmpty(localisedString))
            {
                // Skipped IDs make no button, so spawnedButtons indexes can differ from button
                // IDs, while a button's name stays its ID index.
                continue;
            }

            var go = Instantiate(prefabObj, parentObj);
            // The prefab must have a child named "Text" holding a TMP_Text.
            go.transform.Find("Text").GetComponent<TMP_Text>().text = localisedString;

            Button button = go.GetComponent<Button>();
            go.name = buttonNumber.ToString();
            button.onClick.AddListener(() =>
            {
                // When enableButtonEvent is false clicks are ignored and no selection is recorded.
                if (enableButtonEvent)
                    ButtonSelected(buttonNumber);
            });

            // Add the button to the container used by the keyboard lib so they can be handled via tab + arrow keys
            spawnedButtons.Add(button);
            UIInput.UpdateSpeechKey(button, localisedString);
        }

        // Listeners run after all buttons are made, so spawnedButtons is complete for them.
        OnSpawnComplete?.Invoke();
        // Wait a frame or two as to fill up the text and buttons sizes
        // Otherwise if the text dynamically fits the size it won't be applied until forced and therefor keyboard nav will fail
        StartCoroutine(RefreshFieldsCR());

        // NOTE: This check isn't really needed, try to get around it and it allows us to fix an issue with spawned buttons with keyboard navigation
        if(ConfigManager.GetBool("keyboardNavigation", false))
        {
            var win = mainSequence.dialogUI.GetComponent<UIWindow>();

            if (win != null)
            {
                win.SetupUIElements();
            }
        }
    }

    System.Collections.IEnumerator RefreshFieldsCR()
    {
        // After 0.2 seconds the text has sized, so forcing a mesh update gives correct bounds.
        yield return new WaitForSeconds(0.2f);

        foreach (var btn in spawnedButtons)
        {
            btn.GetComponentInChildren<TextMeshProUGUI>().ForceMeshUpdate(false, true);
        }
    }

    #region Public methods

    public void ButtonSelected(int buttonID)
    {
        // Only the first selection passes until Init runs again, which stops double submits.
        if (hasButtonBeenPressed)
        {
            return;
        }

        hasButtonBeenPressed = true;

        mainSequence.dialogUI.ButtonClicked(buttonID);

        OnButtonSelected?.Invoke(buttonID);
    }

    /// <summary>
    /// Waits half a second, hides the dialog, waits another half second, then leaves the node by
    /// the given route.
    /// </summary>
    public void Press_NodeExit(string exitRoute)
    {
        GenericPopupSequence mainSequence = GetComponentInParent<GenericPopupSequence>();

        StartCoroutine(NodeExit(exitRoute, mainSequence));
    }

    #endregion

    #region Private methods

    IEnumerator NodeExit(string exitRoute, GenericPopupSequence mainSequence)
    {
        yield return new WaitForSeconds(0.5f);

        // Possible to report
        mainSequence.dialogUI.Hide();

        yield return new WaitForSeconds(0.5f);

        // Proceed to next node
        mainSequence.nodeOwner.OnExit(exitRoute);


        yield break;
    }
    #endregion

}
