using UnityEngine;

namespace Mibeza {
    /// <summary>
    /// Base for add-ons. Each one subscribes to events on the assigned conversationSequence.
    /// </summary>
    public class ConversationAddon : MonoBehaviour {
        [System.Serializable]
        public class CategoryValueChanges
        {
            public string category;
            /// <summary>
            /// The change in conversation value for the answer category
            /// </summary>
            public int valueChange;
        }

        public ConversationSequence conversationSequence;
    }
}
