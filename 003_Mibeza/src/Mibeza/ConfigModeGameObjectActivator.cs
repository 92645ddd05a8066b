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

		void Awake() {
			ConfigManager.OnChange += Reset;
		}

		void OnDestroy() {
			ConfigManager.OnChange -= Reset;
		}

		public void Reset() {
			bool value = ConfigManager.GetBool(key, false);
			// With reverse set, the object is shown when the flag is false.
			bool htmlVRValue = reverse ? !value : value;
			// The handler stays subscribed while the object is inactive, so later config
			// changes can turn it back on.
			gameObject.SetActive(htmlVRValue);
		}
    }
}
