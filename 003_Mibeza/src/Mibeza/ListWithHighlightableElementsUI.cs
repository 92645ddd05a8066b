using UnityEngine;
using Mibeza.Utility;

namespace Mibeza
{
    public class ListWithHighlightableElementsUI : MonoBehaviour, ISmartTextReceiver
    {
        /// <summary>
        /// Place this script on a UI gameobject that contains a list of items with Animator components.
        /// The Animator components should have trigger parameters for on and off states.
        /// This script will allow you to toggle the highlight state of items in the list by calling SetHighlight.
        /// </summary>

        public string GetName()
        {
            return gameObject.name;
        }

        /// <summary>
        /// Body is empty, so text sent through ISmartTextReceiver is ignored.
        /// </summary>
        public void Set(string localeID)
        {

        }
        [SerializeField] string onAnimationStateTrigger = "on";
        [SerializeField] string offAnimationStateTrigger = "off";
        [SerializeField] private GameObject listItemPrefab = default;

        public void SetHighlight(string key, bool state)
        {
            // The key is a child object name; the child needs an Animator whose trigger names
            // match the two serialized fields.
            Scenegraph.Find(gameObject, key)
                .gameObject.GetComponent<Animator>().SetTrigger(state ? onAnimationStateTrigger : offAnimationStateTrigger);
        }
    }
}
