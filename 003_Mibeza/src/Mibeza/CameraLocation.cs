/*
 * PropLocation that caches its own Camera in Awake and disables it, if present.
 */
using UnityEngine;

namespace Mibeza {
    public class CameraLocation : PropLocation {
        public Camera Camera { get; private set; }

        public void Awake() {
            Camera = GetComponent<Camera>();
            if (Camera) Camera.enabled = false;
        }
    }
}
