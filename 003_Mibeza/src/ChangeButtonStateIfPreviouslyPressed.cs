/*
 * Records that a button was pressed by storing a value in the current session state. On each
 * enable it reads that value back: a pressed button is either made non-interactable or its
 * animator bool is set, depending on visitedBehaviour.
 */
using Mibeza;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ChangeButtonStateIfPreviouslyPressed : MonoBehaviour
{
    [FormerlySerializedAs("animatorTrigger")]
    [SerializeField, Tooltip("Put in the animator trigger state if you want to stylise a button after being visited")] 
    private string animatorParameter = "Visited";
    
    [SerializeField, Tooltip("This is required to give this button a unique key in the session state")]
    private string buttonPersistanceId;

    [SerializeField] private VisitedBehaviour visitedBehaviour;
    
    private Button button;
    private const string StatePrefix = "buttonState_";
    
    private enum VisitedBehaviour
    {
        // Will disable the button if it has been pressed before
        Disable,
        Animation
    }
    
    private void OnEnable()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(OnButtonPressed);

        // Only a null ID is rejected. In that case the press listener is still added, but the
        // button state is not updated.
        if (buttonPersistanceId == null)
        {
            Debug.LogError("buttonPersistanceId is null");
            return;
        }
        
        UpdateButtonState();
    }

    private void UpdateButtonState()
    {
        bool persistentPressedState = GetPersistentPressedState();
        Animator animator = button.GetComponent<Animator>();
        // The button becomes non-interactable only when it was pressed before and the behaviour is
        // Disable. With Animation it stays clickable.
        button.interactable = !persistentPressedState || visitedBehaviour == VisitedBehaviour.Animation;

        if (visitedBehaviour == VisitedBehaviour.Animation && animator)
        {
            animator.SetBool(animatorParameter, persistentPressedState);
        }
    }

    private void OnDisable()
    {
        button.onClick.RemoveListener(OnButtonPressed);
    }
    
    /// <summary>
    /// A press only records the state. The button's look changes the next time OnEnable runs.
    /// </summary>
    private void OnButtonPressed()
    {
        SetPersistentPressedState(true);
    }

    /// <summary>
    /// Example: an ID of "intro" gives the key "buttonState_intro".
    /// </summary>
    private string SessionStateKey => StatePrefix + buttonPersistanceId;
    
    private void SetPersistentPressedState(bool visited)
    {
        if (visited)
        {
            ScenarioManager.Instance.currentSession.SetState(SessionStateKey, "pressed");
        }
        else
        {
            ScenarioManager.Instance.currentSession.DeleteState(SessionStateKey);
        }
    }

    /// <summary>
    /// Any non-null stored value counts as pressed.
    /// </summary>
    private bool GetPersistentPressedState()
    {
        return ScenarioManager.Instance.currentSession.GetState(SessionStateKey) != null;
    }
}
