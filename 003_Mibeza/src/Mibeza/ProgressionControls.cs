/*
 * Shows and drives the rewind, pause and fast-forward controls during content playback. Start
 * picks the VR or on-screen control set, wires the buttons and registers the object as a command
 * receiver, and OnDestroy unregisters it. Each frame, Update shows the controls only while the
 * static OnProgressionUserRequest event has a subscriber, playback is inside content, no
 * application panel is open and showControls is set; it then polls VR input and refreshes the
 * button states. Button clicks, VR joypad flicks and received commands all go through
 * GenerateEvent, which raises the static event. Because the static event and flag outlive any one
 * instance, UnsubscribeAll resets them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.Utility;

namespace Mibeza
{
    public class ProgressionControls : MonoBehaviour, ICommand
    {
		private ICommand command;
		/// <summary>
		/// A static switch that hides the controls when false. UnsubscribeAll sets it back to true.
		/// </summary>
		public static bool showControls = true;

        private float progressionControlsOnScreenTime = 5f;
        [SerializeField] private UnityEngine.UI.Button fastForwardButton;
        [SerializeField] private UnityEngine.UI.Button rewindButton;
        [SerializeField] private UnityEngine.UI.Button pauseButton;
        [SerializeField] private GameObject onscreenUI;
        [SerializeField] private GameObject VRUI;
        [SerializeField] private Image vrControllerImage;
        [SerializeField] private KeyCode fwdKeyCode = KeyCode.RightArrow;
        [SerializeField] private KeyCode rwdKeyCode = KeyCode.LeftArrow;
        [SerializeField] private Sprite playIcon, pauseIcon;

        [Header("VR Controller Images")]
        [SerializeField] private Sprite focusPlusImage;
        [SerializeField] private Sprite focusThreeImage;
        [SerializeField] private Sprite oculusImage;
        [SerializeField] private Sprite picoImage;

        private float passedTime = 0f;
        private float heightCheck = 0f;
        /// <summary>
        /// Latches a VR joypad flick, so holding the pad sideways fires one event until the pad
        /// returns near centre or the button is released.
        /// </summary>
        private bool vrJoypadReleased = true;
        private Animator animator = null;
        private bool visible = false;
        private bool docked = false;
        private Image pauseGraphic = null;

        private Vector2 touchStartPosition = Vector2.zero;
        private Vector2 touchEndPosition = Vector2.zero;

        private GameObject progressionUI;
        private ApplicationUI applicationUI;

        public bool Visible => visible;

        public enum ControlEvent
        {
            FastForward = 0,
            Rewind
        }

        public delegate void OnProgressionUserEvent(ControlEvent control);
        /// <summary>
        /// Static so listeners can subscribe without a reference to the instance. While it has no
        /// subscribers, Update keeps the controls hidden.
        /// </summary>
        public static event OnProgressionUserEvent OnProgressionUserRequest;


        private void Start()
        {
            // The animator and the size below are read from the chosen UI, so the VR feature flag
            // must be settled before Start runs.
            progressionUI = AppSettings.Features.VR ? VRUI : onscreenUI;
            animator = progressionUI.GetComponentInChildren<Animator>();
            visible = false;
            // The pause button's first child must carry the Image whose sprite swaps between the
            // play and pause icons.
            pauseGraphic = pauseButton.transform.GetChild(0).gameObject.GetComponent<Image>();

			fastForwardButton.onClick.AddListener(() => {
				GenerateEvent(ControlEvent.FastForward);
			});
			rewindButton.onClick.AddListener(() => {
				GenerateEvent(ControlEvent.Rewind);
            });
			pauseButton.onClick.AddListener(TogglePause);
			heightCheck = progressionUI.GetComponent<RectTransform>().sizeDelta.y;

            if(AppSettings.Features.VR) StartCoroutine(ChangeControllerImage());

            applicationUI = FindObjectOfType<ApplicationUI>();

            // Held in an ICommand-typed field so the interface's register and unregister calls are
            // made through it on this object.
            command = this;
            command.RegisterCommandReceiver();
        }

        private void OnDestroy()
        {
            command.UnregisterCommandReceiver();
        }

        private IEnumerator ChangeControllerImage()
        {
            // we need to wait a bit to give the system time to setup its controllers

            yield return new WaitForSeconds(1f);

            Utility.ControllerType t = Utility.BSInput.Current.GetControllerType();

            if(t == Utility.ControllerType.WVR_FocusPlus)
            {
                vrControllerImage.sprite = focusPlusImage;
            }
            else if(t == Utility.ControllerType.WVR_FocusThree)
            {
                vrControllerImage.sprite = focusThreeImage;
            }
            else if(t == Utility.ControllerType.Pico_Neo2)
            {
                vrControllerImage.sprite = picoImage;
            }
            else
            {
                // Any controller type not matched above falls back to the Oculus image.
                vrControllerImage.sprite = oculusImage;
            }
        }

        /// <summary>
        /// The shared exit for clicks, VR input and commands. It resets passedTime and raises the
        /// event only if something is subscribed.
        /// </summary>
        public void GenerateEvent(ControlEvent controlEvent)
		{
			passedTime = 0f;
			OnProgressionUserRequest?.Invoke(controlEvent);
		}

		private void TogglePause()
		{
			// Flips the hard pause through MenuActions, then refreshes the icon and disables both
			// skip buttons while paused.
			MenuActions.SetHardPauseState(!AppSettings.HardPaused, true);
			UpdateButtonStates();
		}

		private void UpdateButtonStates()
		{
			pauseGraphic.sprite = AppSettings.HardPaused ? playIcon : pauseIcon;
			fastForwardButton.interactable = !AppSettings.HardPaused;
			rewindButton.interactable = !AppSettings.HardPaused;
		}

		private void Update()
		{
			// The show branch runs only when the controls are hidden, a listener is subscribed,
			// playback is inside content, no panel is open and showControls is true.
			if((!visible && OnProgressionUserRequest != null && Singleton<StepSequencer>.Instance.InsideContent() && !applicationUI.CheckIfAnyPanelIsOpen() && showControls))
			{
				animator.SetBool("visible", true);
				visible = true;
			}
			else if(visible && OnProgressionUserRequest == null || !Singleton<StepSequencer>.Instance.InsideContent() || applicationUI.CheckIfAnyPanelIsOpen() || !showControls)
			{
				animator.SetBool("visible", false);
				visible = false;
				passedTime = 0f;
			}

            // Equivalent to visible || !showControls, so VR input and button states are still
            // polled while the flag keeps the controls hidden.
            if (visible || (!visible && !showControls))
            {
                CheckInputDevices();
                UpdateButtonStates();
            }

        }

        public void TriggerDocker()
        {
            if (AppSettings.Features.VR)
            {

            }
            else
            { 

            }
        }

        private void CheckInputDevices()
        {
            if (AppSettings.Features.VR)
            {
                BSInput ctrl = BSInput.Current;
                if (!ctrl) 
                {
                    return;
                }
                // A skip needs the left hand's button One held together with a sideways push on
                // the dominant hand's joypad.
                bool triggerDown = ctrl.Get(ButtonType.One, HandType.Left);
                float padPosition = ctrl.GetAxis(ButtonType.Joypad, HandType.Dominant).x;

                if (triggerDown)
                {
                    // For example, x = -0.5 fires Rewind and clears the latch, staying at -0.5
                    // fires nothing more, and dropping to 0.1 sets the latch again. A value of
                    // exactly ±0.3 neither fires nor re-arms.
                    if (padPosition < -0.3f && vrJoypadReleased)
                    {
                        vrJoypadReleased = false;
                        BSInput.Current.Haptic(HapticType.Confirm, HandType.Right);
                        GenerateEvent(ControlEvent.Rewind);
                    }
                    else 
                    if (padPosition > 0.3f && vrJoypadReleased)
                    {
                        vrJoypadReleased = false;
                        BSInput.Current.Haptic(HapticType.Confirm, HandType.Right);
                        GenerateEvent(ControlEvent.FastForward);
                    }
                    else
                    if (Mathf.Abs(padPosition) < 0.3f)
                    {
                        vrJoypadReleased = true;
                    }
                }
                else
                {
                    vrJoypadReleased = true;
                }
            }
        }

		/// <summary>
		/// Removes every subscriber and restores showControls, so Update keeps the controls hidden
		/// until something subscribes again.
		/// </summary>
		public static void UnsubscribeAll()
		{
			OnProgressionUserRequest = null;
            showControls = true;
		}




        /// <summary>
        /// Commands are ignored while the controls are hidden. Pause and Play set
        /// AppSettings.HardPaused directly rather than through MenuActions, and every case does
        /// nothing while SoftPaused is set, such as while a system dialog is open.
        /// </summary>
        public void Invoke(Command command)
        {
            if (!visible) return;

            switch (command)
            {
                case Command.Pause:
                    // Pause acts only when the game is not already paused, so it never toggles.
                    // Play likewise acts only when hard-paused.
                    if (AppSettings.HardPaused || AppSettings.SoftPaused)
                    {
                        return;
                    }

                    AppSettings.HardPaused = true;
                    UpdateButtonStates();
                    break;

                case Command.Play:
                    if (!AppSettings.HardPaused || AppSettings.SoftPaused)
                    {
                        return;
                    }
                    AppSettings.HardPaused = false;
                    UpdateButtonStates();
                    break;

                case Command.Forward:

                    if (AppSettings.HardPaused || AppSettings.SoftPaused)
                    {
                        return;
                    }
                    GenerateEvent(ControlEvent.FastForward);

                    break;

                case Command.Rewind:
                    if (AppSettings.HardPaused || AppSettings.SoftPaused)
                    {
                        return;
                    }
                    GenerateEvent(ControlEvent.Rewind);

                    break;

            }

        }
    }
}
