/*
 * Classifies a UI object by the components on it and decides whether keyboard navigation may land
 * on it now. Init must run first: it sets the type, uses that type to add or disable a Selectable,
 * then attaches a SelectableIndicator. Available reads both the type and that Selectable, so
 * calling it before Init fails for non-text elements. Subclasses override Available to replace
 * these criteria with their own.
 */
using Mibeza;
using Mibeza.UI;
using Mibeza.Utility;
using CurvedUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIElement : MonoBehaviour
{
    public enum UIElementType
    {
        NotSpecified,
        Button,
        Toggle,
        Text,
        ClickToContinue,
        InputField
    }

    [Tooltip("Use this bool to disable a ui element.")]
    [SerializeField] protected bool forceIgnore = false;

    /// <summary>
    /// Recomputed by every Init from the components present, so it is hidden rather than set in the
    /// inspector.
    /// </summary>
    [HideInInspector] public UIElementType type = UIElementType.NotSpecified;

    [HideInInspector] public SelectableIndicator indicator;

    private Selectable selectable;

    public void Init()
    {
        SetUIElementType();
        ConfigureSelectable();
        SetupIndicator();
    }

    public AudioClip GetAudioClip()
    {
        return null;
    }

    private void SetupIndicator()
    {
        indicator = gameObject.AddComponentIfMissing<SelectableIndicator>();
    }

    private void ConfigureSelectable()
    {
        // Every type except text gets a Selectable, and one left with navigation mode None is
        // switched to Automatic so Unity can route arrow keys to it.
        if (type != UIElementType.Text)
        {
            selectable = gameObject.AddComponentIfMissing<Selectable>();
            if (selectable.navigation.mode == Navigation.Mode.None)
            {
                // Navigation is a struct, so it is copied, edited and assigned back; assigning
                // selectable.navigation.mode directly would not compile.
                Navigation nav = selectable.navigation;
                nav.mode = Navigation.Mode.Automatic;
                selectable.navigation = nav;
            }
        }
        else
        {
            // Text keeps any existing Selectable but disables it, so the navigator's own window
            // lists can still reach the text while Unity's automatic navigation no longer sees it.
            selectable = gameObject.GetComponent<Selectable>();
            if (selectable)
            {
                selectable.enabled = false;
            }
        }
    }

    private void SetUIElementType()
    {
        // The checks run in order and later matches overwrite earlier ones, so InputField beats
        // ClickToContinue, which beats Text, Toggle and Button; for example, an object with both a
        // Button and a DialogUI becomes ClickToContinue.
        type = UIElementType.NotSpecified;

        if (GetComponent<Button>())
        {
            type = UIElementType.Button;
        }

        if (GetComponent<Toggle>())
        {
            type = UIElementType.Toggle;
        }

        if (GetComponent<TextMeshProUGUI>())
        {
            type = UIElementType.Text;
        }

        if (GetComponent<DialogUI>())
        {
            type = UIElementType.ClickToContinue;
        }

        if (GetComponent<TMP_InputField>())
        {
            type = UIElementType.InputField;
        }
    }

    /// <summary>
    /// For when a UIElement has other criteria, such as another component.
    /// </summary>
    public virtual bool Available()
    {
        if (forceIgnore)
        {
            return false;
        }

        if (type == UIElementType.Text)
        {
            // Text visible means the screen reader is on.
            bool screenReaderEnabled = gameObject.activeSelf && gameObject.activeInHierarchy && ConfigManager.GetBool("screenReader");
            // Text must have something to be read.
            bool containsText = !string.IsNullOrEmpty(gameObject.GetComponent<TextMeshProUGUI>().text);
            // The text is considered available when:
            // 1. It is under a button that has ClickToContinue enabled.
            // 2. It doesn't have a button below it.

            // The DialogUI model panel is a ClickToContinue dialog, it needs ClickToContinue to be true
            // The Intro panel should be a normal dialog and require normal navigation.
            Button parentButton = GetComponentInParent<Button>(true);
            // Defaults to true, so text with no Button above it counts; a parent Button flips it
            // to false unless that same button object carries a DialogUI with clickToContinue set.
            bool isClickToContinue = true;
            if (parentButton != null)
            {
                DialogUI parentDialog = parentButton.gameObject.GetComponent<DialogUI>();
                if (parentDialog != null && parentDialog.clickToContinue)
                {
                    isClickToContinue = true;
                }
                else
                {
                    isClickToContinue = false;
                }
            }

            return screenReaderEnabled && isClickToContinue && containsText;
        }
        else if (type == UIElementType.Button)
        {
            BSButton bsButton = GetComponent<BSButton>();
            // Buttons also need their BSButton component enabled, on top of the checks every other
            // selectable type gets.
            return gameObject.activeSelf && gameObject.activeInHierarchy && selectable.IsActive() && selectable.interactable && bsButton.enabled;
        }
        else
        {
            return gameObject.activeSelf && gameObject.activeInHierarchy && selectable.IsActive() && selectable.interactable;
        }
    }
}
