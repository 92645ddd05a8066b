/*
 * Builds a paged list of selectable customisation entries inside a dialog and remembers which one
 * the user picked. Populate hides the component when there are no options; otherwise it starts a
 * new page every maxPerPage entries and sets each option's chip colour, index, button text and
 * click action. It then resets pagination to the first item. A click stores the clicked element's
 * index and reports button 0 to the parent dialog, after which GetSelected returns that index.
 */
using System;
using System.Collections.Generic;
using Mibeza;
using Mibeza.UI;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.UI;

public class CustomisationsSelectionUI : MonoBehaviour
{
    [SerializeField]
    private Button refreshButton;

    [SerializeField]
    private GameObject elementPrefab;

    [SerializeField]
    private GameObject pagePrefab;

    [SerializeField]
    private Transform holder;

    [SerializeField]
    private int maxPerPage;

    [SerializeField]
    private Pagination pagination;

    /// <summary>
    /// Must keep an entry whose id is "default": GetChipColour falls back to it, and without it
    /// Find returns null and reading its colour throws.
    /// </summary>
    [SerializeField]
    private List<ChipConfig> chipConfigs = new List<ChipConfig>()
    {
        new ChipConfig(defaultChipID, new Color(0.4117647f, 0.4117647f, 0.4117647f)),
    };

    private int selectedElementIndex;

    private DialogUI dialogUI;

    private const string defaultChipID = "default";

    public void AssignRefreshButtonAction(Action action)
    {
        // Removing first means repeated calls leave only the latest action on the button.
        refreshButton.onClick.RemoveAllListeners();
        refreshButton.onClick.AddListener(() =>
        {
            action();
        });
    }

    public void Populate(List<CustomisationElementUI.Options> options, string buttonText, DialogUI parentDialogUI)
    {
        if (options.Count == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        holder.DestroyImmediateChildren();

        dialogUI = parentDialogUI;
        GameObject currentPageHolder = null;
        for (int i = 0; i < options.Count; i++)
        {
            // maxPerPage must be above zero, since i % 0 throws. With maxPerPage 4 and 10 options,
            // pages start at i = 0, 4 and 8, holding 4, 4 and 2 entries.
            if (i % maxPerPage == 0)
            {
                // Create a Page
                currentPageHolder = Instantiate(pagePrefab, holder);
            }
            var element = Instantiate(elementPrefab, currentPageHolder.transform).GetComponent<Toggle>();
            var elementUIScript = element.GetComponent<CustomisationElementUI>();
            // elementUIScript is declared inside the loop, so each lambda captures its own element
            // rather than the last one created.
            options[i].buttonAction = () =>
            {
                selectedElementIndex = elementUIScript.index;
                dialogUI.ButtonClicked(0);
            };
            options[i].chipColour = GetChipColour(options[i].chipLabelText);
            options[i].index = i;
            options[i].buttonText = buttonText;
            elementUIScript.Populate(options[i]);
        }

        pagination.Setup();
        pagination.GotoItem(0);
        currentPageHolder?.SetActive(true);
    }

    public int GetSelected()
    {
        return selectedElementIndex;
    }

    private Color GetChipColour(string chipText)
    {
        // A label with no matching id, including null, gets the colour of the "default" entry.
        return chipConfigs.Find(c => c.id == chipText)?.colour ?? chipConfigs.Find(c => c.id == defaultChipID).colour;
    }
    
    [Serializable]
    private class ChipConfig
    {
        [SerializeField]
        public string id;
        
        [SerializeField]
        public Color colour;

        public ChipConfig(string id, Color colour)
        {
            this.id = id;
            this.colour = colour;
        }
    }
}
