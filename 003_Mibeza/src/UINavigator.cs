/*
 * Drives keyboard focus through registered UI windows outside VR, with commands arriving through
 * Invoke as Next, Submit and Cancel. Next first makes sure a valid element is selected. Only if
 * that element's indicator is already showing does it advance, to the next available element in
 * the same window or else in the following windows, wrapping around. It then shows the indicator
 * and, with the screen reader on, announces the element type. currentElement and currentWindow are
 * the shared state, changed only through SetSelected, which hides the old indicator and moves the
 * EventSystem selection.
 */
using Mibeza;
using Mibeza.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UINavigator : MonoBehaviour, ICommand
{
    public GameObject elementFocusIndicatorPrefab;

    private ICommand commandReceiver;

    /// <summary>
    /// List order is search order: prioritised windows are inserted at the front, so they are tried
    /// first both for the initial selection and when wrapping.
    /// </summary>
    private List<UIWindow> uiWindows = new List<UIWindow>();

    private UIWindow currentWindow;

    private UIElement currentElement;
    
    public UIElement CurrentElement
    {
        get { return currentElement; }
    }

    private GameObject currentSelected
    {
        get
        {
            return EventSystem.current.currentSelectedGameObject;
        }
    }

    public void RegisterUIWindow(UIWindow uiWindow)
    {
        // Duplicate registrations are ignored, so a window keeps the position it got first.
        if(!uiWindows.Contains(uiWindow))
        {
            if(uiWindow.prioritise)
            {
                uiWindows.Insert(0, uiWindow);
            }
            else
            {
                uiWindows.Add(uiWindow);
            }
        }
    }
    public void UnregisterUIWindow(UIWindow uiWindow)
    {
        uiWindows.Remove(uiWindow);
    }

    private void SetSelected(UIElement element, UIWindow window)
    {
        // The old element's indicator must be hidden before currentElement is replaced; afterwards
        // HideIndicator would reach the new element instead.
        HideIndicator();

        currentElement = element;
        currentWindow = window;

        if (element != null)
        {
            EventSystem.current.SetSelectedGameObject(element.gameObject);
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    private Selectable FindSelectableInDirection(Vector3 direction)
    {
        var current = currentSelected.GetComponent<Selectable>();
        if (current == null)
            return null;

        Vector3 currentPos = GetScreenPosition(current);

        var allSelectables = Selectable.allSelectablesArray;
        Selectable closest = null;

        float closestDist = float.MaxValue;

        foreach (var selectable in allSelectables)
        {
            if (selectable == current || !selectable.IsInteractable() || !selectable.gameObject.activeInHierarchy)
                continue;

            Vector3 pos = GetScreenPosition(selectable) - currentPos;

            // A dot product above 0.5 with the normalized offset keeps candidates within 60
            // degrees of a unit direction; among those the smallest squared distance wins, which
            // needs no square root.
            if (Vector3.Dot(direction, pos.normalized) > 0.5f)
            {
                float dist = pos.sqrMagnitude;
                if (dist < closestDist)
                {
                    closestDist = dist;
                    closest = selectable;
                }
            }
        }
        return closest;
    }

    private Vector3 GetScreenPosition(Selectable selectable)
    {
        var canvas = selectable.GetComponentInParent<Canvas>();
        if (canvas == null)
            return Vector3.zero;

        // World-space canvases are projected through the main camera; other canvases use the
        // transform position as is, which for overlay canvases is already in screen pixels.
        return canvas.renderMode == RenderMode.WorldSpace
        ? RectTransformUtility.WorldToScreenPoint(Camera.main, selectable.transform.position)
        : selectable.transform.position;
    }


    /// <summary>
    /// Connected to the input system
    /// </summary>
    private void NextElement()
    {
        // The first Next only selects and shows the indicator, and movement starts once the
        // indicator is visible; if the current element has become unavailable,
        // CheckSelectableExists reselects the first available one instead of moving.
        if(CheckSelectableExists() && currentElement.indicator.Visible)
        {
            FindNextSelectable();
        }

        ShowIndicator();
    }

    private void FindNextSelectable()
    {
        UIElement nextElement = null;
        UIWindow nextWindow = null;

        int currentWindowIndex = uiWindows.IndexOf(currentWindow);
        int currentElementIndex = uiWindows[currentWindowIndex].uiElements.IndexOf(currentElement);

        bool found = false;

        // Try to find an available element in the current window first
        if (currentWindow && currentWindow.Available() && currentElementIndex < uiWindows[currentWindowIndex].uiElements.Count - 1)
        {
            found = FindNextAvailableElementInCurrentWindow(ref nextElement, ref nextWindow, currentWindowIndex, currentElementIndex);
        }

        // If no element was found in the current window, search for an available element in all windows
        if (!found)
        {
            found = FindNextAvailableElementAndWindow(ref nextElement, ref nextWindow, currentWindowIndex);
        }

        // If an available element is found, set it as selected
        if (found)
        {
            SetSelected(nextElement, nextWindow);
        }
    }

    private bool FindNextAvailableElementInCurrentWindow(ref UIElement nextElement, ref UIWindow nextWindow, int currentWindowIndex, int currentElementIndex)
    {
        for (int i = currentElementIndex + 1; i < uiWindows[currentWindowIndex].uiElements.Count; i++)
        {
            if (uiWindows[currentWindowIndex].uiElements[i] != null && uiWindows[currentWindowIndex].uiElements[i].Available())
            {
                nextElement = uiWindows[currentWindowIndex].uiElements[i];
                nextWindow = uiWindows[currentWindowIndex];
                return true;
            }
        }
        return false;
    }

    private bool FindNextAvailableElementAndWindow(ref UIElement nextElement, ref UIWindow nextWindow, int currentWindowIndex)
    {
        // Starts one past the current window and wraps with modulo; with 3 windows and current
        // index 2 it checks 0, 1 and then 2, so the current window is tried last, from its first
        // available element.
        int nextWindowIndex = (currentWindowIndex + 1) % uiWindows.Count;
        int initialindex = nextWindowIndex;

        do
        {
            if (uiWindows[nextWindowIndex].Available())
            {
                nextElement = uiWindows[nextWindowIndex].GetFirstAvailableUIElement();

                if (nextElement != null)
                {
                    nextWindow = uiWindows[nextWindowIndex];
                    return true;
                }
                else
                {
                    // continue jumps to the loop condition, so this path advances exactly once,
                    // like the path for an unavailable window.
                    nextWindowIndex = (nextWindowIndex + 1) % uiWindows.Count;
                    continue;
                }
            }

            nextWindowIndex = (nextWindowIndex + 1) % uiWindows.Count;
        } while (nextWindowIndex != initialindex);

        return false;
    }

    /// <summary>
    /// Connected to the input system
    /// </summary>
    private void Cancel()
    {
        HideIndicator();

        SetSelected(null, null);
    }

    /// <summary>
    /// Connected to the input system
    /// </summary>
    private void Submit()
    {
        // Text elements are only read, not activated, so Submit does nothing for them.
        if(currentElement == null)
        {
            return;
        }
        if (currentElement.type == UIElement.UIElementType.Text)
        {
            return;
        }

        HideIndicator();

        // Sends the submit event to whatever the EventSystem has selected, which SetSelected set
        // to the current element's object.
        ExecuteEvents.Execute(currentSelected, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);

        if (currentElement.type == UIElement.UIElementType.ClickToContinue)
        {
            // Only a click-to-continue submit makes BSInput override the down input.
            BSInput.Current.OverrideDownInput();
        }
    }

    private bool CheckSelectableExists()
    {
        if(currentElement && currentElement.Available())
        {
            return true;
        }
        else
        {
            // Falls back to the first available element so the next call has something to move
            // from, and returns false so the caller does not also advance in the same call.
            SetInitialSelectable();
            return false;
        }
    }

    private void SetInitialSelectable()
    {
        for (int i = 0; i < uiWindows.Count; i++)
        {
            // Windows are scanned in list order, so a prioritised window wins; a window whose
            // elements are all unavailable is passed over.
            if (uiWindows[i] != null && uiWindows[i].Available())
            {
                UIElement element = uiWindows[i].GetFirstAvailableUIElement();
                if (element != null)
                {
                    SetSelected(element, uiWindows[i]);
                    return;
                }
            }
        }
    }

    private void HideIndicator()
    {
        if(currentElement != null)
        {
            currentElement.indicator.Hide();
        }
    }

    private void Awake()
    {
        InputSystem.SetupSystemComponent();

        // Outside VR only, this registers for commands, applies the keyboardNavigation setting and
        // drops the selection on every left click, so mouse use clears keyboard focus.
        if (!AppSettings.Features.VR)
        {
            commandReceiver = this;
            commandReceiver.RegisterCommandReceiver();

            HideIndicator();

            InputSystem.ToggleKeyboardControls(ConfigManager.GetBool("keyboardNavigation"));

            InputSystem.GetInputSystemUIInputModule().leftClick.action.performed += (ctx) =>
            {
                Cancel(); // Could be confused with '<cancel>' command, but UINavigator will never receive <cancel> while in VR, as this is a non-VR method
            };
        }
    }

    private void OnDestroy()
    {
        // Mirrors the VR check in Awake, since commandReceiver is only assigned when not in VR.
        if (!AppSettings.Features.VR)
        {
            commandReceiver.UnregisterCommandReceiver();

            HideIndicator();
        }
    }


    /// <summary>
    /// Anything that should happen after ShowIndicator
    /// i.e. SpeakTheUI, PlayAudio, Etc
    /// </summary>
    private void ShowIndicator()
    {
        if(currentElement == null)
        {
            return;
        }

        currentElement.indicator.Show();

        // Only Button, Toggle, ClickToContinue and Text have announcements; InputField and
        // NotSpecified show the indicator silently.
        if (ConfigManager.GetBool("screenReader"))
        {
            switch (currentElement.type)
            {
                case UIElement.UIElementType.Button:
                    Announcements.PlayAnnouncement(Announcements.AnnouncementType.SelectionButton);
                    break;

                case UIElement.UIElementType.Toggle:
                    Announcements.PlayAnnouncement(Announcements.AnnouncementType.SelectionToggle);
                    break;

                case UIElement.UIElementType.ClickToContinue:
                    Announcements.PlayAnnouncement(Announcements.AnnouncementType.SelectionClickToContinue);
                    break;

                case UIElement.UIElementType.Text:
                    Announcements.PlayAnnouncement(Announcements.AnnouncementType.SelectionText);
                    break;
            }
        }
    }

    // defined by ICommand
    public void Invoke(Command command)
    {
        // Command values other than Cancel, Submit and Next are ignored.
        switch (command)
        {
            case Command.Cancel:
                Cancel();
                break;

            case Command.Submit:
                Submit();
                break;

            case Command.Next:
                NextElement();
                break;
        }
    }
}
