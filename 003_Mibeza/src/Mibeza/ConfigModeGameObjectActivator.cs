using UnityEngine;

namespace Mibeza {
    public class ConfigModeGameObjectActivator : MonoBehaviour {

		[SerializeField] private string key;
		[SerializeField] private bool reverse = false;

        /// <summary>
        /// Start applies the state even on the first enable, before any config change.
        /// </summary>
        void Start() {
			Reset();
        }

		void OnEnable() {
			ConfigManager.OnChange += Reset;
		}

		void OnDisable() {
			ConfigManager.OnChange -= Reset;
		}

		public void Reset() {
			bool value = ConfigManager.GetBool(key, false);
			// With reverse set, the object is shown when the flag is false.
			bool htmlVRValue = reverse ? !value : value;
			// If this deactivates the object, OnDisable unsubscribes it, so it will not turn
			// itself back on after later config changes.
			gameObject.SetActive(htmlVRValue);
		}
    }
}
