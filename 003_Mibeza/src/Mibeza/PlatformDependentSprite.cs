/*
 * At Start, picks the controller sprite for the Image on this object from the controller type that
 * BSInput reports. Focus Plus, Focus Three, Pico 4 and Pico Neo 3 each get their own sprite, and
 * any other type falls back to oculusImage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza
{
    using Utility;

    public class PlatformDependentSprite : MonoBehaviour
    {
        [SerializeField] private Sprite focusPlusImage;
        [SerializeField] private Sprite focusThreeImage;
        [SerializeField] private Sprite picoN3Image;
        [SerializeField] private Sprite pico4Image;
        [SerializeField] private Sprite oculusImage;

        private Image image;

        private void Start()
        {
            image = GetComponent<Image>();

            var controllerType = BSInput.Current.GetControllerType();

            if (controllerType == ControllerType.WVR_FocusPlus) image.sprite = focusPlusImage;
            else if (controllerType == ControllerType.WVR_FocusThree) image.sprite = focusThreeImage;
            else if (controllerType == ControllerType.Pico_4) image.sprite = pico4Image;
            else if (controllerType == ControllerType.Pico_Neo3) image.sprite = picoN3Image;
            else image.sprite = oculusImage;

            // Keeps each sprite's own proportions inside the Image rect.
            image.preserveAspect = true;
        }
    }
}
