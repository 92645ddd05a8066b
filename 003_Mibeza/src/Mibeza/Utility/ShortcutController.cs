/*
 * Turns keyboard shortcuts from the "shortcuts" input action map, and VR controller gestures, into
 * ControlEvent requests broadcast through the static OnShortcutRequest event. Start caches the
 * actions and the VR input. Update polls them each frame, but only while the app is not paused and
 * the step sequencer reports being inside content.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Mibeza.Utility
{
    public class ShortcutController : MonoBehaviour
    {
        public enum ControlEvent
        {
            FastForward,
            Rewind,
            Pause,
            SkipNode
        };

        StepSequencer stepSequencer;

        public delegate void OnShortcutEvent(ControlEvent control);
        /// <summary>
        /// Static, so subscribers receive requests from every instance and from RequestShortcut
        /// calls anywhere.
        /// </summary>
        public static event OnShortcutEvent OnShortcutRequest;

        BSInput currentInput;
        bool VRInputAvailable = true;

        // The hand that must be in use to press this button to activate rewind/skip.
        public HandType activationHandVR;
        public ButtonType activationButtonVR = ButtonType.One;

        // The hand that must be use to control rewind/skip progression.
        public HandType progressionHandVR = HandType.Right;

        // local tracker for joypad axis state
        bool vrJoypadReleased = true;

        const float AXIS_THRESHOLD = .3f;

        InputAction fastForwardAction;
        InputAction rewindAction;
        InputAction skipAction;

        void Start()
        {
            if (AppSettings.Features.VR)
            {
                currentInput = BSInput.Current;

                if (currentInput == null)
                {
                    // Without VR input, the VR branch of Update is skipped for the life of this
                    // component.
                    VRInputAvailable = false;
                    BSLogger.Log("VR Input not available");
                }
            }

            var shortcutsActions = InputSystem.GetInputSystemUIInputModule().actionsAsset.FindActionMap("shortcuts");
            fastForwardAction = shortcutsActions.FindAction("fastForward");
            rewindAction = shortcutsActions.FindAction("rewind");
            skipAction = shortcutsActions.FindAction("skip");
            // The map is enabled here, so shortcuts respond only after this Start has run.
            shortcutsActions.Enable();

            stepSequencer = Singleton<StepSequencer>.Instance;
        }

        public void Update()
        {
            if (AppSettings.HardPaused || AppSettings.SoftPaused)
                return;

            if (stepSequencer.InsideContent() == false)
                return;

            if (fastForwardAction.WasPressedThisFrame())
            {
                RequestShortcut(ControlEvent.FastForward);
            }

            // Rewind fires when its key is released, while fast-forward and skip fire on press.
            if (rewindAction.WasReleasedThisFrame())
            {
                RequestShortcut(ControlEvent.Rewind);
            }

            if (skipAction.WasPressedThisFrame())
            {
                RequestShortcut(ControlEvent.SkipNode);
                // Skip both broadcasts the shortcut and issues the SkipNode command directly.
                CommandsCentre.InvokeCommand(Command.SkipNode);
            }

            if (AppSettings.Features.VR && AppSettings.Features.VR && VRInputAvailable)
            {
                // The activation button must be held on the activation hand, while the joypad is
                // read from the progression hand.
                if (currentInput.Get(activationButtonVR, activationHandVR))
                {
                    var joyPad = currentInput.GetAxis(ButtonType.Joypad, progressionHandVR);
                    // Example: an x of -0.5 raises Rewind once. Holding it does nothing more until
                    // x returns inside ±0.3 or the button is let go, which re-arms it.
                    if (joyPad.x < -AXIS_THRESHOLD && vrJoypadReleased)
                    {
                        BSLogger.Log("Rewind Joypad Pressed");
                        vrJoypadReleased = false;
                        currentInput.Haptic(HapticType.Confirm, progressionHandVR);
                        // VR requests invoke the event directly, so they bypass RequestShortcut's
                        // logging.
                        OnShortcutRequest?.Invoke(ControlEvent.Rewind);
                    }
                    else if (joyPad.x > AXIS_THRESHOLD && vrJoypadReleased)
                    {
                        BSLogger.Log("Fast Forward Joypad Pressed");
                        vrJoypadReleased = false;
                        currentInput.Haptic(HapticType.Confirm, progressionHandVR);
                        OnShortcutRequest?.Invoke(ControlEvent.FastForward);
                    }
                    else if (Mathf.Abs(joyPad.x) < AXIS_THRESHOLD)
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

        public static void RequestShortcut(ControlEvent control)
        {
            BSLogger.Log("Shortcut Requested: " + control.ToString());
            OnShortcutRequest?.Invoke(control);
        }
    }
}
