/*
 * Adds one extra button to a GPButtonSpawner's list that picks one of the interactable spawned
 * choices at random. When the spawner reports that spawning is complete, this collects the
 * interactable buttons, keyed by the number in their names, and can hide all spawned buttons. It
 * then instantiates the extra button from the spawner's prefab, with the localised
 * "<localisationID>/random" text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Mibeza;
using TMPro;
using System.Linq;

/// <summary>
/// Important! Add this to the same UI page as where the button spawner is, and attach to the button spawner
/// This adds an extra button at the top that allows player to select a random button with all the choices
/// </summary>
[RequireComponent(typeof(GPButtonSpawner))]
public class GPRandomButtonChooser : MonoBehaviour
{
    [Tooltip("Ticking this hides all the original spawned buttons and just leaves the random button this script creates")]
    [SerializeField]
    [FormerlySerializedAs("removeOtherButtons")]
    private bool disableSpawnedButtons;

    private GPButtonSpawner buttonSpawner;
    private Mibeza.GenericPopupSequence mainSequence;
    Dictionary<int, Button> interactableSpwanedButtons = new Dictionary<int, Button>();

    void Awake()
    {
        buttonSpawner = GetComponent<GPButtonSpawner>();
        buttonSpawner.OnSpawnComplete += SpawnRandomButton;
    }

    void OnDisable()
    {
        buttonSpawner.OnSpawnComplete -= SpawnRandomButton;
    }

    private void SpawnRandomButton()
    {
        mainSequence = buttonSpawner.mainSequence;
        GetSpawnedInteractableButtons();

        if (disableSpawnedButtons)
        {
            DisableAllSpawnedButtons();
        }

        // With no interactable buttons, the extra button is not created. This check comes after
        // the hiding step, so disableSpawnedButtons can leave nothing visible.
        if (interactableSpwanedButtons.Count == 0)
        {
            Debug.LogError("No choices left or no buttons");
            return;
        }

        var randomButtonObj = Instantiate(buttonSpawner.buttonPrefab, buttonSpawner.buttonParent);
        randomButtonObj.transform.Find("Text").GetComponent<TMP_Text>().text = Mibeza.Localisation.GetText(mainSequence.localisationID + "/random");
        randomButtonObj.GetComponent<Button>().transition = Selectable.Transition.Animation;
        randomButtonObj.GetComponent<Button>().onClick.AddListener(delegate
        {
            // Random.Range with ints excludes the upper bound, so with 3 entries the index is 0, 1
            // or 2.
            int randomIndex = UnityEngine.Random.Range(0, interactableSpwanedButtons.Count);
            StartCoroutine(PressButtonCR(randomIndex));
        });
    }

    private IEnumerator PressButtonCR(int buttonIndex)
    {
        interactableSpwanedButtons.ElementAt(buttonIndex).Value.Select();
        yield return new WaitForSeconds(1);
        // The dictionary key is sent, not the random position, so the spawner receives the
        // button's own number.
        buttonSpawner.ButtonSelected(interactableSpwanedButtons.ElementAt(buttonIndex).Key);
    }

    private void GetSpawnedInteractableButtons()
    {
        for (var i = 0; i < buttonSpawner.spawnedButtons.Count; i++)
        {
            var button = buttonSpawner.spawnedButtons[i];
            if (button.interactable)
            {
                // Each interactable button's name must parse as an int and be unique: int.Parse
                // throws on other names, and Dictionary.Add throws on a repeated key.
                interactableSpwanedButtons.Add(int.Parse(button.name), button);
            }
        }
    }

    private void DisableAllSpawnedButtons()
    {
        foreach (var button in buttonSpawner.spawnedButtons)
        {
            button.gameObject.SetActive(false);
        }
    }
}
