/*
 * Fills one customisation entry from an Options object: title, description, an optional creator
 * line, an optional coloured chip, and a button whose label and action come from the options.
 */
using System;
using System.Globalization;
using Mibeza.UI;
using CurvedUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomisationElementUI : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI title;
    [SerializeField] TextMeshProUGUI description;
    [SerializeField] TextMeshProUGUI createdBy;
    [SerializeField] GameObject chipHolder;
    [SerializeField] Image chipImage;
    [SerializeField] TextMeshProUGUI chipLabel;
    [SerializeField] Button button;

    public class Options
    {
        public string titleText;
        public string descriptionText;
        public string chipLabelText;
        public Color chipColour;
        public Action buttonAction;
        public string buttonText;

        public string createdBy;

        public int index;
    }

    [HideInInspector] public int index;

    /// <summary>
    /// index is copied so callers can later tell which entry this is.
    /// </summary>
    public void Populate(Options options)
    {
        index = options.index;

        title.text = options.titleText;
        description.text = options.descriptionText;

        if (createdBy != null)
        {
            createdBy.text = options.createdBy;
        }

        // An empty or null chip label hides the whole chip holder.
        if (string.IsNullOrEmpty(options.chipLabelText))
        {
            chipHolder.SetActive(false);
        }
        else
        {
            chipHolder.SetActive(true);
            // The chip label is lowercased and then title-cased in the current culture, so "NEW
            // ITEM" becomes "New Item".
            chipLabel.text = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(options.chipLabelText.ToLower());
            chipImage.color = options.chipColour;
        }

        button.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = options.buttonText;
        button.onClick.AddListener(
            () =>
            {
                // buttonAction is read from options when the button is clicked, not when Populate
                // runs.
                options.buttonAction();
            });                
    }
}
