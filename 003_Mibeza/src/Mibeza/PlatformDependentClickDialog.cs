/*
 * Sets a fixed start state: every controller image and the images container are hidden, and the
 * button is left active. The null-conditional calls skip references that are null.
 */
using UnityEngine;

namespace Mibeza
{
    public class PlatformDependentClickDialog : MonoBehaviour
    {
        [SerializeField] private GameObject images;
        [SerializeField] private GameObject viveControllerImage;
        [SerializeField] private GameObject oculusControllerImage;
        [SerializeField] private GameObject picoControllerImage;
        [SerializeField] private GameObject button;

        private void Start()
        {
            oculusControllerImage?.SetActive(false);
            viveControllerImage?.SetActive(false);
            picoControllerImage?.SetActive(false);
            button?.SetActive(false);
            images?.SetActive(false);
            button?.SetActive(true);
        }
    }
}
