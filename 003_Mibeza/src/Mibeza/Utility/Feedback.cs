/*
 * A ScriptableObject that configures a feedback prompt: its ID, the option IDs it offers, and
 * whether submitting with no selection, or selecting several options, is allowed.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Mibeza.Utility
{
    [CreateAssetMenu(fileName = "FeedbackSetup", menuName = "Mibeza/Feedback Setup")]
    public class Feedback : ScriptableObject, IIdentifiable
    {
        /// <summary>
        /// Serialised privately and exposed only through the read-only ID, so it is set in the
        /// editor.
        /// </summary>
        [SerializeField]
        private string id = "feedback_id";
        
        [Header("Settings")]
        [Tooltip("Can the user not choose any options? This will be used to disable/enable submit button.")]
        public bool allowEmptyFeedback = false;
        [Tooltip("Can the user select multiple options?")]
        public bool allowMultiSelection = false;

        public string ID => id;

        public List<string> optionsIDs = new List<string>();
    }
}
