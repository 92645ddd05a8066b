/*
 * Dialog that lists buttons under buttonHolder. The first AddMenuItem after Clear, or after the
 * dialog is created, removes the existing children first. Each added button then reports its
 * insertion index to ButtonClicked.
 */
using UnityEngine;
using UnityEngine.UI;
using Mibeza.Utility;
using Mibeza.UI;

namespace Mibeza
{
    public class MenuSelectionUI : DialogUI
    {
        public Transform buttonHolder;

        /// <summary>
        /// Count of buttons added since the last Clear; it also gives the next button's index.
        /// </summary>
        private int itemsAdded = 0;

        public override void Awake()
        {
            base.Awake();
        }

        public void Clear()
        {
            itemsAdded = 0;
            Scenegraph.DestroyChildren(buttonHolder);
        }

        public void QuickPopulate(string title, string description)
        {
            SetLocalisedText("Text", title);
            SetLocalisedText("Description", description);
        }

        public void AddMenuItem(GameObject menuItem)
        {
            Button button = menuItem.GetComponent<Button>();

            if (itemsAdded == 0)
                Clear();

            button.transform.SetParent(buttonHolder, false);
            button.transform.localPosition = Vector3.zero;
            button.transform.localScale = Vector3.one;
            button.transform.localRotation = Quaternion.identity;
            button.GetComponent<BSButton>().ResizeCollider();

            // Post-increment gives the first button index 0 and the second index 1; the lambda
            // captures this copy, not the field.
            int itemID = itemsAdded++;

            button.onClick.AddListener(() => ButtonClicked(itemID));
        }
    }
}
