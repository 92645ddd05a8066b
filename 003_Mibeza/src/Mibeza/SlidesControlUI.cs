/*
 * Shows the current slide position as "current / total" and steps through slides using the
 * SlidesManager singleton, which is cached in Awake before the buttons are wired. Each back or
 * forward click moves the page index by one, then refreshes the label and the button states.
 * OnEnable refreshes both again when the panel reappears. In VR mode with a VR control present,
 * the label also follows SlidePageIndexUpdated events raised elsewhere, and the subscription is
 * removed in OnDestroy under the same check. Outside VR, the extra button resizes the laptop
 * screen instead.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.Utility;

namespace Mibeza
{
    public class SlidesControlUI: MonoBehaviour
    {
        [SerializeField] private Button backButton;
        [SerializeField] private Button forwardButton;
        [SerializeField] private Button changeLaptopScreenSizeButton;
        [SerializeField] private TextMeshProUGUI slideIndexTextUI;

        private SlidesManager slidesManager;

        private void Awake()
        {
            slidesManager = Singleton<SlidesManager>.Instance;
            Initialise();
        }

        private void OnEnable()
        {
            SlideIndexUpdate();
            UpdateButtonStates();
        }

        private void SlideIndexUpdate()
        {
            // The index is zero-based, so index 0 of 5 slides shows "1 / 5".
            slideIndexTextUI.text =
                $"{slidesManager.CurrentSlideIndex + 1} / {slidesManager.SlideCount}";
        }

        /// <summary>
        /// Overload used as the SlidePageIndexUpdated handler; it shows the values passed with the
        /// event instead of reading the manager.
        /// </summary>
        private void SlideIndexUpdate(int currentIndex, int slideCount)
        {
            slideIndexTextUI.text = $"{currentIndex + 1} / {slideCount}";
        }

        private void Initialise()
        {
            SlideIndexUpdate();
            UpdateButtonStates();

            backButton?.onClick.AddListener(() =>
            {
                slidesManager.ChangePageIndex(-1);
                SlideIndexUpdate();
                UpdateButtonStates();
            });
            forwardButton?.onClick.AddListener(() =>
            {
                slidesManager.ChangePageIndex(1);
                SlideIndexUpdate();
                UpdateButtonStates();
            });
            if (AppSettings.Features.VR)
            {
                // Only subscribes when a VR control exists, so events can drive the label without
                // a click here.
                if (slidesManager.CurrentVRControl != null) slidesManager.SlidePageIndexUpdated += SlideIndexUpdate;
                changeLaptopScreenSizeButton?.gameObject.SetActive(false);
            }
            else
                changeLaptopScreenSizeButton?.onClick.AddListener(() => slidesManager.ChangeLaptopScreenSize());
        }

        private void UpdateButtonStates()
        {
            // Back is disabled on the first slide; forward is disabled when index + 1 equals the
            // count, e.g. index 4 of 5.
            backButton.interactable = slidesManager.CurrentSlideIndex != 0;
            forwardButton.interactable = slidesManager.CurrentSlideIndex + 1 != slidesManager.SlideCount;
        }

        private void OnDestroy()
        {
            if (AppSettings.Features.VR && slidesManager.CurrentVRControl != null)
                slidesManager.SlidePageIndexUpdated -= SlideIndexUpdate;
        }
    }
}
