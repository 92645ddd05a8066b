/*
 * Hard-pause popup offering resume, close, a TV close-up view and a safe space. currentlyPaused is
 * set when the popup is shown and cleared when hard pause ends through IPausable. Every button
 * ignores clicks while it is false.
 */
using System;
using Mibeza.UI;
using Mibeza.Utility;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza
{
    public class PauseUIHandler : PopupUI, IPausable
    {
        [SerializeField] private Button closeButton;
        [SerializeField] private Button resumeButton;
        [SerializeField] private Button tvCloseUpButton;
        [SerializeField] private TVCloseUpUI tvCloseUpUI;

        [SerializeField] [Header("Safe Space")]
        private Button safeSpaceButton;

        [SerializeField] private GameObject safeSpaceObject;

        private ApplicationUI applicationUI;
        private bool currentlyPaused;

        public override void Show(Action onComplete = null)
        {
            currentlyPaused = true;
            base.Show(onComplete);
        }

        private void Start()
        {
            applicationUI = FindObjectOfType<ApplicationUI>();

            closeButton.onClick.AddListener(() =>
            {
                if (currentlyPaused)
                    applicationUI.CloseCurrentlyOpenPanel();
            });

            resumeButton.onClick.AddListener(() =>
            {
                if (currentlyPaused)
                    applicationUI.CloseCurrentlyOpenPanel();
            });

            tvCloseUpButton.onClick.AddListener(() =>
            {
                if (currentlyPaused)
                {
                    // Blocks leaving hard pause while the close-up runs. The popup hides and the
                    // close-up starts. When the close-up completes, the popup is shown again and
                    // cancelling is allowed once more.
                    AppSettings.canCancelHardPause = false;
                    Hide(() =>
                    {
                        tvCloseUpUI.Init(() =>
                        {
                            Show();
                            AppSettings.canCancelHardPause = true;
                        });
                    });
                }
            });

            safeSpaceButton.onClick.AddListener(() =>
            {
                if (currentlyPaused)
                {
                    // The safe-space object is activated before ActivateSafeSpace is called, and
                    // this popup hides straight away. The completion callback disables the object
                    // again and reopens the hard-pause panel.
                    safeSpaceObject.SetActive(true);
                    safeSpaceObject.GetComponent<SafeSpaceUI>().ActivateSafeSpace(() =>
                    {
                        safeSpaceObject.SetActive(false);
                        applicationUI.OpenPanel(ApplicationUI.PanelType.HardPause);
                    });
                    Hide();
                }
            });
        }

        public void OnHardPauseStateChange(bool state)
        {
            // Only the end of a hard pause matters here; Show sets the flag back to true.
            if (!state) currentlyPaused = false;
        }

        /// <summary>
        /// Soft pause has no effect on this popup.
        /// </summary>
        public void OnSoftPauseStateChange(bool state)
        {
        }
    }
}
