/*
 * Shows the object in Awake only when captions are enabled.
 */
using UnityEngine;

namespace Mibeza {
    public class EnabledOnCaptions : MonoBehaviour {
        private void Awake() {
            this.gameObject.SetActive(AppSettings.CaptionsEnabled);
        }
    }
}
