/*
 * Flips the captionsEnabled config flag and shows or hides the CaptionsUI script target to match.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mibeza
{
    public class CaptionsToggle : MonoBehaviour
    {
        /// <summary>
        /// Toggles the captions state and saves the setting.
        /// </summary>
        public void Toggle()
        {
            bool newValue = !ConfigManager.GetBool("captionsEnabled");
            ConfigManager.SetBool("captionsEnabled", newValue, ConfigManager.Layer.Volatile, true);

            var captions = ScriptTarget.Find("CaptionsUI");
            // If no CaptionsUI target is found, only the setting changes.
            if (captions)
            {
                captions.gameObject.SetActive(newValue);
            }
        }
    }
}
