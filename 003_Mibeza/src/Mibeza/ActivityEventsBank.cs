using System.Linq;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Stores multiple ActivityEventsAssetPayload to be loaded when switching from one data state to another.
    /// </summary>
    [CreateAssetMenu(fileName = "ActivityEventsBank", menuName = "Mibeza/Bank/ActivityEventsBank")]
    public class ActivityEventsBank : ScriptableObject
    {
        public ActivityEventsPayload[] payloads;

        [System.Serializable]
        public class ActivityEventsPayload
        {
            public string id;
            [Tooltip("The list of states that will be retrieved to be a part of the meta.")]
            public string[] states;
        }

        /// <summary>
        /// Returns null when no payload has the id; the first match wins when ids repeat.
        /// </summary>
        public ActivityEventsPayload GetPayload(string id)
        {
            return payloads.FirstOrDefault(x => x.id == id);
        }
    }
}
