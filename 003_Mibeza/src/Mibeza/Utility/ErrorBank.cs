/*
 * A ScriptableObject that lists custom errors by ID, each with the button type to show for it.
 * Lookups scan the list in order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza.Utility
{
    [CreateAssetMenu(fileName = "ErrorBank", menuName = "Mibeza/ErrorBank", order = 1)]
    public class ErrorBank : ScriptableObject
    {
        [System.Serializable]
        public class Error
        {
            public string ID;
            [Tooltip("Button to display for this error")]
            public ErrorButtonType ErrorButton;
        }

        [Header("Custom Errors")]
        public List<Error> customErrors = new List<Error>();

        /// <summary>
        /// Returns the first entry with the given ID. When nothing matches, it reports
        /// ERROR_NOT_FOUND through the error handling manager, logs the missing ID and returns
        /// null.
        /// </summary>
        public Error GetErrorByID(string id)
        {
            foreach (Error error in customErrors)
            {
                if (error.ID == id)
                    return error;
            }
            
            ErrorHandlingManager.Instance.HandleError(ErrorConsts.ERROR_NOT_FOUND, "Could not find error");
            
            Debug.LogError("Could not find error with id " + id + " in ErrorBank.");
            return null;
        }
    }
}
