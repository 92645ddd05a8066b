/*
 * Gathers a window's navigable UI elements and registers the window with the scene's UINavigator.
 * Awake collects text, buttons, toggles and input fields, inactive ones included, into uiElements,
 * giving each a UIElement component and calling Init. It then reorders them by the preferred list
 * and, for click-to-continue dialogs, puts the window's own button first. Available decides
 * whether the window takes part and is overridden by subclasses; GetFirstAvailableUIElement walks
 * the ordered list for the first usable element. OnDestroy unregisters the window.
 */
using System.Collections.Generic;
using Mibeza.Utility;
using Mibeza.VR;
using Mibeza.UI;
using CurvedUI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIWindow : MonoBehaviour
{
    [Tooltip("This boolean will determine if the window will be put higher in the order to give it priority.")]
    public bool prioritise = false;

    [Tooltip("This boolean will determine if the window will be ignored by the UINavigator. Use this boolean if there are nested window UIs.")]
    public bool forceIgnore = false;

    [SerializeField] protected List<GameObject> preferredOrderOfElements;

    private UINavigator uiNavigator;

    public List<UIElement> uiElements = new();

    public UIElement GetFirstAvailableUIElement()
    {
        for (int i = 0; i < uiElements.Count; ++i)
        {
            // Null entries are skipped; the method returns null when nothing is available.
            if (uiElements[i] != null && uiElements[i].Available())
                return uiElements[i];
        }
        return null;
    }

    public virtual bool Available()
    {
        if (forceIgnore)
            return false;

        // When a DialogUI is attached, its visibility and top-layer state replace the active check
        // rather than adding to it.
        bool available = gameObject.activeSelf && gameObject.activeInHierarchy;
        DialogUI dialogUI = GetComponent<DialogUI>();
        if (dialogUI) available = dialogUI.visible && dialogUI.IsTopLayer();
        return available;
    }

    private void Awake()
    {
        // Elements are collected before registering, so the navigator receives a populated list.
        uiNavigator = FindObjectOfType<UINavigator>();
        SetupUIElements();
        if (uiNavigator)
            uiNavigator.RegisterUIWindow(this);
    }

    public void SetupUIElements()
    {
        // Ignored windows collect no elements and leave uiElements as it is.
        if (forceIgnore) return;
        

        TextMeshProUGUI[] textMeshProUIObjects = GetComponentsInChildren<TextMeshProUGUI>(true);
        foreach (TextMeshProUGUI uiText in textMeshProUIObjects)
        {
            // Text inside a Button is skipped because the button itself becomes the element.
            if (uiText.GetComponentInParent<Button>(true) != null)
                continue;
            // Elements are appended; uiElements is not cleared first.
            UIElement element = uiText.AddComponentIfMissing<UIElement>();
            element.Init();
            uiElements.Add(element);
        }

        Button[] buttons = GetComponentsInChildren<Button>(true);
        foreach (Button button in buttons)
        {
            UIElement element = button.AddComponentIfMissing<UIElement>();
            element.Init();
            uiElements.Add(element);
        }

        Toggle[] toggles = GetComponentsInChildren<Toggle>(true);
        foreach (Toggle toggle in toggles)
        {
            UIElement element = toggle.AddComponentIfMissing<UIElement>();
            element.Init();
            uiElements.Add(element);
        }

        TMP_InputField[] inputFields = GetComponentsInChildren<TMP_InputField>(true);
        foreach (TMP_InputField inputField in inputFields)
        {
            UIElement element = inputField.AddComponentIfMissing<UIElement>();
            element.Init();
            uiElements.Add(element);
        }

        // Before reordering, the collection order is texts, then buttons, then toggles, then input
        // fields, each in hierarchy order.
        ReorderBasedOnPreference();
    }

    /// <summary>
    /// Elements named in the preferred list, or their child elements, are placed in that order, and
    /// any element not named follows in collection order.
    /// </summary>
    public virtual void ReorderBasedOnPreference()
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
                    // Removing from uiElements before the AddRange below keeps each named element
                    // from appearing twice.
                    uiElements.Remove(element);
                    reordered.Add(element);
                }
                else
                {
                    // A named object without its own UIElement contributes all UIElements beneath
                    // it, inactive ones included.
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

        DialogUI dialog = GetComponent<DialogUI>();
        // Click-to-continue dialogs put their own Button first even when a preferred order was
        // given, since this runs after the list is reordered.
        if (dialog && dialog.clickToContinue)
        {
            // Let this button be selected by default so we can exit this dialog box.
            Button myButton = GetComponent<Button>();
            if (myButton != null)
            {
                UIElement element = myButton.AddComponentIfMissing<UIElement>();
                element.Init();
                
                // Removing and then inserting at 0 keeps the button from being listed twice.
                uiElements.Remove(element);
                uiElements.Insert(0, element);
            }
        }
    }

    // Call this method to capture the current order and store it in the prefab asset.
    public void ManualSetup()
    {
        SetupUIElements();

        // Appends each collected element's GameObject to preferredOrderOfElements, which must be
        // assigned; existing entries are kept.
        foreach (var uiElement in uiElements)
        {
            preferredOrderOfElements.Add(uiElement.gameObject);
        }
    }

    private void OnDestroy()
    {
        // Unregisters only if a navigator was found in Awake.
        if (uiNavigator)
            uiNavigator.UnregisterUIWindow(this);
    }
}
