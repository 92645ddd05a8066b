/*
 * Sets objects active or inactive at Start from AppSettings.Features.VR: activatedObjects are
 * active only in VR, and deactivatedObjects only outside it.
 */
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR;

namespace Mibeza {
    public class InteractionModeDependentActivates : MonoBehaviour {
        public GameObject[] activatedObjects;
        public GameObject[] deactivatedObjects;

        private void Start() {
            // A null array is skipped. This runs once, so a later change to the flag has no
            // effect.
            if (activatedObjects != null) {
                for (int i = 0; i < activatedObjects.Length; i++) {
                    activatedObjects[i].SetActive(AppSettings.Features.VR);
                }
            }

            if (deactivatedObjects != null) {
                for (int i = 0; i < deactivatedObjects.Length; i++) {
                    deactivatedObjects[i].SetActive(!AppSettings.Features.VR);
                }
            }
        }
    }
}
