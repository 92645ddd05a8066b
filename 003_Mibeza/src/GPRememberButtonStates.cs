/*
 * Marks the choices of a GPButtonSpawner that were picked on earlier visits, and offers a way out
 * once none remain. Each selection appends its button id to the sequence's buttonPressedIDs. On
 * the next spawn, SetButtonStates compares every button id with that list and either shows the
 * re-entry icon or makes the button non-interactable. When no interactable button is left, it adds
 * an exit button or exits at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using TMPro;
using System.Linq;

/// <summary>
/// This is important for all untested cases with int in the buttonPressedIDs
/// we need to add an exit button
/// We also separate the type of buttons in case we want to have different types of above two behaviors
/// </summary>
[RequireComponent(typeof(GPButtonSpawner))]
public class GPRememberButtonStates : MonoBehaviour
{
    [SerializeField]
    private TMP_Text exitMessage;
    [SerializeField] private bool showReentryIcon;
    [Tooltip("if we want to call the save button event from somewhere else, set this to false (e.g. conversation")]
    private GPButtonSpawner buttonSpawner;
    private GenericPopupSequence mainSequence;
    [SerializeField] private bool addExitButton = true;

    void Awake()
    {
        buttonSpawner = GetComponent<GPButtonSpawner>();
        buttonSpawner.OnSpawnComplete += SetButtonStates;
        buttonSpawner.OnButtonSelected += OnButtonSelected;
        mainSequence = buttonSpawner.mainSequence;
    }

    private void OnDisable()
    {
        buttonSpawner.OnSpawnComplete -= SetButtonStates;
        buttonSpawner.OnButtonSelected -= OnButtonSelected;
    }

    private void SetButtonStates()
    {
        mainSequence = buttonSpawner.mainSequence;

        bool someButtonsRemaining = false;
        for (var i = 0; i < buttonSpawner.spawnedButtons.Count; i++)
        {
            var buttonID = mainSequence.buttonIDs[i];

            // Example: with ids ["a","b"], ["a"] pressed and showReentryIcon off, button 0 becomes
            // non-interactable while button 1 stays, so the exit path is skipped. With the icon
            // on, both buttons stay interactable.
            foreach (var buttonPressedID in mainSequence.buttonPressedIDs)
            {
                if (buttonID == buttonPressedID)
                {
                    if (showReentryIcon)
                    {
                        buttonSpawner.spawnedButtons[i].transform.Find("Text/Icon").GetComponent<Image>().enabled = true;
                    }
                    else
                    {
                        buttonSpawner.spawnedButtons[i].interactable = false;

                    }
                }
            }
            if (buttonSpawner.spawnedButtons[i].interactable)
            {
                someButtonsRemaining = true;
            }
        }
        // With zero spawned buttons the flag also stays false, so this branch runs then too.
        if (!someButtonsRemaining)
        {
            if (addExitButton)
            {
                var exitButtonObj = Instantiate(buttonSpawner.buttonPrefab, buttonSpawner.buttonParent);
                exitButtonObj.transform.Find("Text").GetComponent<TMP_Text>().text = Localisation.GetText(mainSequence.localisationID + "/exit");

                if (exitMessage != null)
                {
                   exitMessage.text = Localisation.GetText(mainSequence.localisationID + "/exitMessage");
                }

                exitButtonObj.GetComponent<Button>().onClick.AddListener(delegate
                {
                    mainSequence.nodeOwner.OnExit("exit");
                });
            }
            else
            {
            // With addExitButton off, the node exits straight away instead of waiting for a click.
            mainSequence.nodeOwner.OnExit("exit");
            }
        }
    }

    public void OnButtonSelected(int buttonNumber)
    {
        // buttonNumber indexes buttonIDs, so button positions must match the id order.
        string buttonID = mainSequence.buttonIDs[buttonNumber];
        buttonSpawner.mainSequence.buttonPressedIDs.Add(buttonID);
    }
}
