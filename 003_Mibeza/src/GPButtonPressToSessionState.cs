using UnityEngine;
using Mibeza;
using Mibeza.Utility;

/// <summary>
/// This script was originally designed for StepDosePopup, however it can function for any GenericPopup.
/// It is designed to check add new State data to the current session.
/// To use, add this to any GenericPopup, add one for each such value you would need to track.
/// This is mostly designed with inversed values in mind, as to how the Step Dose data needed to store such data.
/// </summary>
public class GPButtonPressToSessionState : MonoBehaviour
{
    /* Example: {stateID},{valueIfUpCurrently},{valueIfDownCurrently}
     * if you wish to have a duplicate state, i.e. in the case of mulitple instances of this script on a single screen, make sure that the stateID is the same
     * however the valueIfUpCurrently should always be .. well, the opposite*/
    public void ToggleStateViaButtonPress(string state)
    {
        // The argument is "stateID,valueIfUp,valueIfDown"; fields past the third are ignored.
        var stateSplit = state.Split(',');

        if (stateSplit.Length < 3)
        {
            Debug.LogError("ToggleStateViaButtonPress: stateSplit.Length < 3");
            return;
        }

        var stateID = stateSplit[0];
        var valueIfUp = stateSplit[1];
        var valueIfDown = stateSplit[2];

        string currentValue;
        // Each stored state is compared with the value after StateManagement.GetStateString
        // converts it.
        if (ScenarioManager.Instance.currentSession.GetState(stateID) == StateManagement.GetStateString(valueIfUp))
        {
            ScenarioManager.Instance.currentSession.SetState(stateID, StateManagement.GetStateString(valueIfDown));

            currentValue = valueIfDown;
        }
        else if (ScenarioManager.Instance.currentSession.GetState(stateID) == StateManagement.GetStateString(valueIfDown))
        {
            ScenarioManager.Instance.currentSession.SetState(stateID, StateManagement.GetStateString(valueIfUp));

            currentValue = valueIfUp;
        }
        else
        {
            // This behaviour should not exist
            ScenarioManager.Instance.currentSession.SetState(stateID, StateManagement.GetStateString(valueIfUp));

            currentValue = valueIfUp;
        }

        // The session is saved on every press, after the state change.
        ScenarioManager.Instance.SaveCurrentSessionToLocalStorage();
        BSLogger.Log("Set state: " + stateID + " to " + currentValue, BSLogger.LogClassification.Info);
    }
}
