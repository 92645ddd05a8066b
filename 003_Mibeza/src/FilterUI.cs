/*
 * Shows one named on/off filter as a button whose clicks flip a stored boolean, mirrored into the
 * animator's "FilterState" parameter. SetupFilter sets the id, label and starting state.
 */
using Mibeza;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FilterUI : MonoBehaviour
{
    [SerializeField]
    private Button button;
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private Animator animator;

    private string id;
    private bool value;
    private const string ANIMATION_BOOL_STATE = "FilterState";

    public string ID
    {
        get { return id; } 
    }

    public void SetupFilter(string id, bool filterState, string text)
    {
        this.id = id;
        this.text.text = text;
        SetValue(filterState);
        button.onClick.AddListener(() => ToggleFilter());
    }

    private void OnEnable()
    {
        // Sends the stored value again on activation, so the animator parameter matches it after
        // the object was disabled.
        SetValue(value);
    }

    public void SetValue(bool value)
    {
        this.value = value;
        animator.SetBool(ANIMATION_BOOL_STATE, this.value);
    }

    public bool GetValue()
    {
        return value;
    }

    private void ToggleFilter()
    {
        SetValue(!value);
    }
}
