/*
 * Places a text label on each button listed in UIInput.buttonInfos, showing that button's spoken
 * phrase. While the component is enabled, every buttonListChanged event destroys all tracked
 * labels and spawns them again. This happens only when the speechControl config is on or
 * showLabelsOverride is set.
 */
using System;
using System.Collections.Generic;
using Mibeza;
using Mibeza.Content;
using Mibeza.Utility;
using CurvedUI;
using UnityEngine;
using UnityEngine.UI;

public class ButtonLabelManager : MonoBehaviour
{
    [SerializeField] private GameObject labelOverlay;
    [SerializeField] private bool showLabelsOverride;

    List<GameObject> labels = new List<GameObject>();

    private void OnEnable()
    {
        UIInput.buttonListChanged += OnButtonListChanged;
    }

    private void OnDisable()
    {
        UIInput.buttonListChanged -= OnButtonListChanged;
    }

    public void RefreshLabels()
    {
        // RefreshLabels checks only the config. When speechControl is off it removes the labels
        // even if showLabelsOverride is set.
        if (ConfigManager.GetBool("speechControl", false))
        {
            OnButtonListChanged();
        }
        else
        {
            RemoveLabels();
        }
    }

    private void OnButtonListChanged()
    {
        if (!ConfigManager.GetBool("speechControl", false) && !showLabelsOverride) return;

        RemoveLabels();
        SpawnLabels();

    }

    public void SpawnLabels()
    {
        // Adds labels without clearing the existing ones. OnButtonListChanged removes the old
        // labels first.
        for (int i = 0; i < UIInput.buttonInfos.Count; i++)
        {
            SpawnLabel(UIInput.buttonInfos[i]);
        }
    }

    private GameObject SpawnLabel(UIInput.ButtonInfo buttonInfo)
    {
        if(buttonInfo.button == null)
        {
            return null;
        }

        BSButton bsButton = buttonInfo.button.GetComponent<BSButton>();

        // The label is parented to the button, anchored and pivoted at its bottom centre, and
        // placed using the button's positionOffset. Its scale copies the button's scaleFactor on x
        // and y.
        GameObject label = Instantiate(labelOverlay, buttonInfo.button.transform);
        label.transform.localPosition = new Vector3(0f, 0f, 0f);
        label.transform.localRotation = Quaternion.identity;
        label.transform.localScale = new Vector3(bsButton.scaleFactor.x, bsButton.scaleFactor.y, 1f);

        RectTransform rect = label.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0f);
        rect.anchorMax = new Vector2(0.5f, 0f);
        rect.pivot = new Vector2(0.5f, 0f);
        rect.anchoredPosition = bsButton.positionOffset;

        string buttonLabel = buttonInfo.phraseKey;

        // get the menu's phrase keys, by default its separated by commas
        if (!string.IsNullOrEmpty(buttonInfo.phraseKey))
        {
            // Example: if the split gives "Go Back" and "Return", the label becomes "go back".
            // With useTwoWords it becomes "go back return", after punctuation is stripped and the
            // text is lowercased.
            string[] separatedStrings = TextUtils.SplitAndCleanCSV(buttonInfo.phraseKey);
            
            // make sure we only capture the first menu item's label
            buttonLabel = separatedStrings[0];
            
            // if enabled we'll capture only two words
            if (separatedStrings.Length > 1 && bsButton.useTwoWords)
            {
                buttonLabel = separatedStrings[0] + " " + separatedStrings[1];
            }
            
            // remove any punctuation & make it lower case
            buttonLabel = TextUtils.StripPunctuation(buttonLabel).ToLower();
        }
        else
        {
            buttonLabel = "";
        }

        label.GetComponentInChildren<TMPro.TMP_Text>().text = buttonLabel;

        // adding label shader to any curved UI
        if (AppSettings.Features.VR && label.GetComponentInParent<CurvedUISettings>() != null)
        {
            label.GetComponentInParent<CurvedUISettings>().AddEffectToChildren();
        }
        
        // Only spawned labels are tracked. Entries with no button return null and add nothing.
        labels.Add(label);
        return label;
    }

    public void RemoveLabels()
    {
        foreach (GameObject label in labels)
        {
            Destroy(label);
        }

        labels.Clear();

    }
}
