/*
 * Implements BSInput on Unity XR devices. Update polls the first left and first right device for
 * six boolean features and moves each through a Released, Down, Held, Up cycle. Get, GetDown and
 * GetUp therefore report the state as of the last Update. GetAxis, GetScalar and Haptic query the
 * device directly on each call, and UserPresence reads the headset's userPresence feature. The
 * state arrays are static and sized in Awake from the usage map.
 */
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.XR;

namespace Mibeza.VR
{
    public class UnityXRInput : BSInput
    {
        /// <summary>
        /// Default InputDevice returned by GetDevice when no device matches; callers compare
        /// against it to skip the query.
        /// </summary>
        static readonly InputDevice noInputDevice = new InputDevice();

        // Private Vars
        static UnityXRInput.ButtonState[] leftButtonStates;
        static UnityXRInput.ButtonState[] rightButtonStates;

        /// <summary>
        /// Slot i is read into states[i], and the button queries index with (int)button, so a
        /// ButtonType's numeric value must equal its position here. The order is 0 trigger, 1 grip,
        /// 2 pad click, 3 menu, 4 primary, 5 secondary.
        /// </summary>
        private static InputFeatureUsage<bool>[] buttonToInputFeatureUsageMap = new InputFeatureUsage<bool>[]
        {
            CommonUsages.triggerButton,
            CommonUsages.gripButton,
            CommonUsages.primary2DAxisClick, // Padring Down
            CommonUsages.menuButton,
            CommonUsages.primaryButton,
            CommonUsages.secondaryButton
        };

        private enum ButtonState
        {
            Released, Down, Held, Up
        }

        /// <summary>
        /// A fresh list is filled on each call and the first match wins, so when several devices
        /// match a hand, list order decides.
        /// </summary>
        InputDevice GetDevice(HandType hand)
        {
            List<InputDevice> devices = new List<InputDevice>();
            InputDevices.GetDevicesWithCharacteristics(IsLeftHand(hand) ? InputDeviceCharacteristics.Left : InputDeviceCharacteristics.Right, devices);

            if (devices.Count == 0)
            {
                return noInputDevice;
            }

            return devices[0];
        }

        public void Awake()
        {
            // Sized from the map so every button slot has a state; all start as Released, the
            // enum's default.
            leftButtonStates = new ButtonState[buttonToInputFeatureUsageMap.Length];
            rightButtonStates = new ButtonState[buttonToInputFeatureUsageMap.Length];
        }

        public override Vector2 GetAxis(ButtonType button, HandType hand = HandType.Dominant)
        {
            if (!VRCheck(button))
            {
                return Vector2.zero;
            }

            // Only Joypad has a 2D axis; other buttons read as zero.
            if (button == ButtonType.Joypad)
            {
                InputDevice device = GetDevice(hand);

                if (device == noInputDevice)
                    return Vector2.zero;

                // If the feature read fails, axis keeps its default of zero.
                device.TryGetFeatureValue(CommonUsages.primary2DAxis, out Vector2 axis);
                return axis;
            }
            else
            {
                return Vector2.zero;
            }
        }

        public override bool Get(ButtonType button, HandType hand = HandType.Dominant)
        {
            if (!VRCheck(button))
            {
                return false;
            }

            if (IsLeftHand(hand))
            {
                // Down and Held both count as pressed, so Get is true from the first Update of a
                // press until the release.
                return (leftButtonStates[(int)button] == ButtonState.Down || leftButtonStates[(int)button] == ButtonState.Held);
            }
            else
            {
                return (rightButtonStates[(int)button] == ButtonState.Down || rightButtonStates[(int)button] == ButtonState.Held);
            }
        }

        public override bool GetNear(ButtonType button, HandType hand = HandType.Dominant)
        {
            return false;
        }

        public override float GetScalar(ButtonType button, HandType hand = HandType.Dominant)
        {
            if (!VRCheck(button))
            {
                return 0f;
            }

            InputDevice device = GetDevice(hand);

            if (device == noInputDevice)
                return 0f;

            float val = 0f;
            // Only Trigger and Grip have analog values; any other button returns 0.
            switch (button)
            {
                case ButtonType.Trigger:
                    device.TryGetFeatureValue(CommonUsages.trigger, out val);
                    break;
                case ButtonType.Grip:
                    device.TryGetFeatureValue(CommonUsages.grip, out val);
                    break;
            }

            return val;
        }

        bool IsLeftHand(HandType hand)
        {
            // Left and NonDominant map to the left controller; every other value, Dominant
            // included, maps to the right.
            return hand == HandType.Left || hand == HandType.NonDominant;
        }

        public override bool GetDown(ButtonType button, HandType hand = HandType.Dominant)
        {
            if (!VRCheck(button))
            {
                return false;
            }

            if (IsLeftHand(hand))
            {
                return leftButtonStates[(int)button] == ButtonState.Down;
            }
            else
            {
                return rightButtonStates[(int)button] == ButtonState.Down;
            }
        }

        public override bool GetUp(ButtonType button, HandType hand = HandType.Dominant)
        {
            if (!VRCheck(button))
            {
                return false;
            }

            if (IsLeftHand(hand))
            {
                return leftButtonStates[(int)button] == ButtonState.Up;
            }
            else
            {
                return rightButtonStates[(int)button] == ButtonState.Up;
            }
        }

        public override void Haptic(float frequency = 0.1f, float intensity = 1f, float duration = 0.05f, HandType hand = HandType.Dominant)
        {
            InputDevice device = GetDevice(hand);

            if (device == noInputDevice)
                return;

            // Only devices reporting impulse support get a pulse, sent on channel 0 with the given
            // intensity and duration.
            if (device.TryGetHapticCapabilities(out HapticCapabilities capabilities))
            {
                if (capabilities.supportsImpulse)
                {
                    device.SendHapticImpulse(0, intensity, duration);
                }
            }
        }

        public void Update()
        {
            // GetDown and GetUp each stay true for one Update per press or release.
            UpdateHandButtonStates(ref leftButtonStates, GetDevice(HandType.Left));
            UpdateHandButtonStates(ref rightButtonStates, GetDevice(HandType.Right));
        }

        private void UpdateHandButtonStates(ref ButtonState[] states, InputDevice device)
        {
            for (int i = 0; i < buttonToInputFeatureUsageMap.Length; i++)
            {
                if (device.TryGetFeatureValue(buttonToInputFeatureUsageMap[i], out bool state))
                {
                    if (state)
                    {
                        // Example over four updates of pressed, pressed, released, released: Down,
                        // Held, Up, Released.
                        states[i] = states[i] == ButtonState.Down || states[i] == ButtonState.Held ? ButtonState.Held : ButtonState.Down;
                    }
                    else
                    {
                        states[i] = states[i] == ButtonState.Up || states[i] == ButtonState.Released ? ButtonState.Released : ButtonState.Up;
                    }
                }
                else
                {
                    // A failed read, as with no device, drops straight to Released without passing
                    // through Up.
                    states[i] = UnityXRInput.ButtonState.Released;
                }
            }
        }

        /// <summary>
        /// Reused by UserPresence so each presence poll refills the same list instead of allocating
        /// one.
        /// </summary>
        List<InputDevice> availableDevices = new List<InputDevice>();

        public override bool UserPresence()
        {
            InputDevices.GetDevicesWithCharacteristics(InputDeviceCharacteristics.HeadMounted, availableDevices);

            // No headset counts as no user. Otherwise only the first head-mounted device is asked,
            // and a failed read leaves state false.
            if (availableDevices.Count == 0)
                return false;

            availableDevices[0].TryGetFeatureValue(CommonUsages.userPresence, out bool state);

            return state;
        }
    }
}
