/*
 * Toggles the app's hard pause from a shortcut, the on-screen pause button or a Pause command. It
 * also pauses when the app is suspended or, in VR builds, loses focus. Input only sets flags, and
 * Update polls them each frame and calls HardPause. HardPause checks the AppSettings rules, asks
 * MenuActions to change state, then opens or hides the hard-pause panel and swaps the button icon.
 * menuShowing stops the lifecycle callbacks from lifting a pause the user chose.
 */
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza
{
    using Utility;

    public class PauseController : Singleton<PauseController>, ICommand
    {
        [SerializeField][Header("Pause Button")] private Button pauseButton;
        [SerializeField] private Sprite pauseSprite;
        [SerializeField] private Sprite playSprite;

        /// <summary>
        /// True from opening the hard-pause panel until its hide animation finishes.
        /// </summary>
        private bool menuShowing;

        /// <summary>
        /// Request flags set by input and cleared at the start of HardPause, so one press toggles
        /// once.
        /// </summary>
        private bool pauseViaShortcut;
        private bool pauseViaButton;
        private bool pauseViaUnityEvent;

        private ApplicationUI applicationUI;
        private ICommand commandReceiver;

        private void OnEnable()
        {
            ShortcutController.OnShortcutRequest += OnShortcutRequest;
            // Only records the click; the toggle happens in the next Update.
            pauseButton.onClick.AddListener(() => { pauseViaButton = true; });

            Scenegraph.FindInChildren(pauseButton.transform, "Icon").GetComponent<Image>().sprite = pauseSprite;
        }

        private void OnDisable()
        {
            ShortcutController.OnShortcutRequest -= OnShortcutRequest;
        }

        private void Start()
        {
            applicationUI = FindObjectOfType<ApplicationUI>();
            commandReceiver = this;

            commandReceiver.RegisterCommandReceiver();
        }

        private void OnDestroy()
        {
            commandReceiver.UnregisterCommandReceiver();
        }

        private void Update()
        {
            if (HardPauseButtonTriggered()) HardPause(!AppSettings.HardPaused);

            // The button is disabled when pausing is not allowed or the journal is open. It stays
            // usable while already hard paused so the user can still try to unpause.
            if ((!AppSettings.HardPauseAllowed || ApplicationUI.journalOpen) && !AppSettings.HardPaused)
                pauseButton.interactable = false;
            else pauseButton.interactable = true;

            pauseButton.gameObject.SetActive(ApplicationUI.allowUIMenus);
        }

        private bool HardPauseButtonTriggered()
        {
            var triggered = false;

            if (pauseViaShortcut) triggered = true;
            if (pauseViaButton) triggered = true;
            if (pauseViaUnityEvent) triggered = true;

            return triggered;
        }

        private void OnShortcutRequest(ShortcutController.ControlEvent control)
        {
            if (control == ShortcutController.ControlEvent.Pause)
                pauseViaShortcut = true;
        }

        public void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                // Pauses with false as the second argument and does not open the panel or set
                // menuShowing. On resume the pause is lifted again unless the panel is showing.
                if (AppSettings.HardPauseAllowed) MenuActions.SetHardPauseState(true, false);
            }
            else
            {
                if (!menuShowing) MenuActions.SetHardPauseState(false);
            }
        }

        public void OnApplicationFocus(bool focus)
        {
            if (AppSettings.Features.VR)
            {
                if (!focus)
                {
                    if (AppSettings.HardPauseAllowed) MenuActions.SetHardPauseState(true, false);
                }
                else
                {
                    if (!menuShowing) MenuActions.SetHardPauseState(false);
                }
            }
        }

        public void HardPause(bool state)
        {
            pauseViaShortcut = false;
            pauseViaButton = false;

            // An open journal blocks both pausing and unpausing. The notification is skipped when
            // a popup is already up.
            if ((!AppSettings.HardPauseAllowed && state) || ApplicationUI.journalOpen)
            {
                if (!SystemUIManager.PopupShowing)
                    SystemUIManager.ShowNotification(Localisation.GetText("UnableToPause"), 2f);
                return;
            }

            if (!state && !AppSettings.canCancelHardPause) return;

            // Pause requests while the panel is already open are ignored.
            if (state && menuShowing) return;

            FindObjectOfType<CollapsibleMenu>()?.CloseMenu();

            // Stops here if MenuActions rejects the change, leaving the icon and panel untouched.
            if (!MenuActions.SetHardPauseState(state)) return;

            if (!state)
            {
                // menuShowing and the icon are reset only after the hide animation completes.
                applicationUI.hardPausePopup.Hide(() =>
                {
                    menuShowing = false;
                    Scenegraph.FindInChildren(pauseButton.transform, "Icon").GetComponent<Image>().sprite = pauseSprite;
                });
            }
            else
            {
                Scenegraph.FindInChildren(pauseButton.transform, "Icon").GetComponent<Image>().sprite = playSprite;
                applicationUI.OpenPanel(ApplicationUI.PanelType.HardPause);

                menuShowing = true;
            }
        }

        public void Invoke(Command command)
        {
            switch (command)
            {
                case Command.Pause:
                    HardPause(!AppSettings.HardPaused);
                    break;
            }
        }
    }
}
