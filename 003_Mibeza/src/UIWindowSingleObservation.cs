/*
 * A window variant whose availability ignores any DialogUI and whose navigation list always starts
 * with a UIElement on the window object itself, placed ahead of any preferred order.
 */
using System.Collections.Generic;
using Mibeza.Utility;
using Mibeza.VR;
using Mibeza.UI;
using CurvedUI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIWindowSingleObservation : UIWindow
{
    public override bool Available()
    {
        // Unlike the base check, an attached DialogUI's visibility and top-layer state are not
        // consulted.
        if (forceIgnore)
            return false;

        return gameObject.activeSelf && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Preference ordering matches UIWindow's; only the final step differs, adding the window's own
    /// element regardless of any dialog or button.
    /// </summary>
    public override void ReorderBasedOnPreference()
    {
        List<UIElement> reordered = new List<UIElement>();
        if (preferredOrderOfElements != null && preferredOrderOfElements.Count > 0)
        {
            for (int i = 0; i < preferredOrderOfElements.Count; i++)
            {
                if (preferredOrderOfElements[i] == null)
                    continue;

                UIElement element = preferredOrderOfElements[i].GetComponent<UIElement>();
                if (element != null)
                {
                    uiElements.Remove(element);
                    reordered.Add(element);
                }
                else
                {
                    UIElement[] childElements = preferredOrderOfElements[i].GetComponentsInChildren<UIElement>(true);
                    if (childElements != null && childElements.Length > 0)
                    {
                        foreach (var child in childElements)
                        {
                            uiElements.Remove(child);
                            reordered.Add(child);
                        }
                    }
                }
            }

            reordered.AddRange(uiElements);
            uiElements = reordered;
        }

        // Always add a clickable window component at the start otherwise I can't click it!
        UIElement uiElement = gameObject.AddComponentIfMissing<UIElement>();
        uiElement.Init();
        // Removing before inserting at 0 keeps the element listed once, even when it was already
        // collected or preferred.
        uiElements.Remove(uiElement);
        uiElements.Insert(0, uiElement);
   
    }
}
