/*
 * Changes a named TV screen each time the user triggers an observation. It finds the
 * ObservationSequence and, through ScriptTarget.Find, the WorldSpaceDisplayScreen with targetTVID.
 * For each trigger it either wraps the observation's localised text in bold tags wherever that
 * text appears on the screen, or turns on the highlight for the observation's key in a list under
 * the screen.
 */
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza
{
    /// <summary>
    /// When the user triggers an observation, bolds its text on the target TV or highlights its list item.
    /// </summary>

    public class SlideModifyOnObservationTrigger : MonoBehaviour
    {
        private enum ActionType { BoldSearchAndReplace, HighlightList }

        [SerializeField] private string targetTVID = "";
        [SerializeField] private ActionType actionType;
        [Tooltip("The search and replace will look up this from <rootLocaleID>/<observation.key>")]
        [SerializeField] private string rootLocaleID = "observation";

        private ObservationSequence observationSequence;
        private WorldSpaceDisplayScreen targetScreen;

        void Start()
        {
            observationSequence = FindObjectOfType<ObservationSequence>();

            if (observationSequence == null)
            {
                Debug.LogError("There is no observation sequence in the scene.");
                // Returns before subscribing, so nothing on the screen ever changes.
                return;
            }

            observationSequence.OnUserTrigger += OnTrigger;

            // The as cast yields null when the target exists but is another ScriptTarget type, so
            // that case reaches the same error as a missing target.
            targetScreen= ScriptTarget.Find(targetTVID) as WorldSpaceDisplayScreen;

            if (targetScreen == null)
            {
                Debug.LogError("Cannot find TV or it is not a WorldSpaceDisplayScreen.");
                return;
            }
        }

        void OnTrigger(Observation observation)
        {
            // Covers a target that was never found, or one destroyed since, through the Unity
            // object test.
            if (observation == null || !targetScreen) return;
            
            switch (actionType)
            {
                case ActionType.BoldSearchAndReplace:
                    // Example: with the default root and key k4, the text id is observation/k4.
                    BoldTextInSlide(rootLocaleID + "/" + observation.key);
                    break;
                case ActionType.HighlightList:
                    HighlightListItem(observation.key);
                    break;
                default:
                    break;
            }
        }

        void HighlightListItem(string key)
        {
            targetScreen.GetComponentInChildren<ListWithHighlightableElementsUI>().SetHighlight(key,true);
        }

        void BoldTextInSlide(string searchTextID)
        {
            string text = Localisation.GetText(searchTextID, true);
            // Swaps the shown text for the same text wrapped in bold tags, so the slide must show
            // exactly the localised string.
            targetScreen.SearchAndReplaceTextOnScreen(text, "<b>" + text + "</b>");
        }
    }

}
