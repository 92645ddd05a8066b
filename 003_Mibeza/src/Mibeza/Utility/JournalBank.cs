/*
 * A ScriptableObject that lists journal triggers. Each trigger ties a trigger ID to a localisation
 * key, a category, and flags for notifying the menu and marking the article as read. Triggers are
 * looked up by ID.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza.Utility
{
    [CreateAssetMenu(fileName = "JournalBank", menuName = "Mibeza/JournalBank", order = 1)]
    public class JournalBank : ScriptableObject
    {
        [System.Serializable]
        public class JournalTrigger
        {
            public string ID;
            public LocalisationID localisationID;
            [Tooltip("The category which you want this journal entire to be part of (usually a number)")]
            public string categoryID;
            [Tooltip("If you want a sound and notification icon to appear on the hamburger menu when this trigger is called")]
            public bool notify; //if you want the hamburger menu to notify when a journal should become active
            [Tooltip("If true the article will be set as read.")]
            public bool removeFocus;
            
            /// <summary>
            /// Copies each argument into the matching field. The localisation ID is a class, so the
            /// trigger stores a reference to the same object the caller passed.
            /// </summary>
            public JournalTrigger(string _ID, LocalisationID _localisationID, string _categoryID, bool _notify, bool _removeFocus)
            {
                ID = _ID;
                localisationID = _localisationID;
                categoryID = _categoryID;
                notify = _notify;
                removeFocus = _removeFocus;
            }
        }

        public List<JournalTrigger> journalTriggers = new List<JournalTrigger>();

        /// <summary>
        /// Returns the first trigger with the given ID, or null when none matches. With duplicate
        /// IDs, the later entries are never returned.
        /// </summary>
        public JournalTrigger GetJournalTriggerByID(string id)
        {
            foreach (JournalTrigger entry in journalTriggers)
            {
                if (entry.ID == id)
                    return entry;
            }
            return null;
        }
    }
}
