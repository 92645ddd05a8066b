using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Makes same-named text objects across all siblings share the smallest font size found among them.
/// </summary>
public class HarmonizeSiblingTextSizes : MonoBehaviour
{
    IEnumerator Start()
    {
        // having the start here ensures that Harmonize runs after all UI sizing functions have ran i.e. layout groups 
        yield return null;
        Harmonize(false);
    }

    void Harmonize(bool debugOnly)
    {
        Dictionary<string, float> minTextSizes = new Dictionary<string, float>();
        TextMeshProUGUI[] allTextMeshProUGUI;
        TextMeshProUGUI textMeshProUGUI;

        // 1. Create dictionary for the minimum text size seen for every object name
        for (int i = 0; i < transform.parent.childCount; i++)
        {
            allTextMeshProUGUI = transform.parent.GetChild(i).gameObject.GetComponentsInChildren<TextMeshProUGUI>(true);

            foreach (var item in allTextMeshProUGUI)
            {
                textMeshProUGUI = item;
                // if the name has not been seen yet then this is the first value
                if (!minTextSizes.ContainsKey(textMeshProUGUI.name))
                {
                    minTextSizes.Add(textMeshProUGUI.name, textMeshProUGUI.fontSize);
                }
                // otherwise use the minimum value
                else if (minTextSizes[textMeshProUGUI.name] > textMeshProUGUI.fontSize)
                {
                    minTextSizes[textMeshProUGUI.name] = textMeshProUGUI.fontSize;
                }
            }
        }

        // 2. set active text meshes to use the minimum text sizes
        for (int i = 0; i < transform.parent.childCount; i++)
        {
            // Only active siblings are rewritten, but their sizes come from every sibling.
            if (transform.parent.GetChild(i).gameObject.activeInHierarchy)
            {
                allTextMeshProUGUI = transform.parent.GetChild(i).gameObject.GetComponentsInChildren<TextMeshProUGUI>(false);

                foreach (var item in allTextMeshProUGUI)
                {
                    textMeshProUGUI = item;
                    // Auto sizing must be off, or TextMeshPro would recompute the size and undo
                    // the shared value.
                    textMeshProUGUI.enableAutoSizing = false;
                    textMeshProUGUI.fontSize = minTextSizes[textMeshProUGUI.name];
                }
            }
        }
    }
}
