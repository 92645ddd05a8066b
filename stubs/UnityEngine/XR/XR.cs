// Stand-in for UnityEngine.XR (engine stand-in): no XR devices are present, so every query finds nothing and values stay default.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    [Flags]
    public enum InputDeviceCharacteristics : uint
    {
        None = 0,
        HeadMounted = 1,
        Left = 256,
        Right = 512
    }

    public struct InputFeatureUsage<T>
    {
        public InputFeatureUsage(string usageName)
        {
        }
    }

    public struct HapticCapabilities
    {
        public bool supportsImpulse { get; set; }
    }

    public struct InputDevice : IEquatable<InputDevice>
    {
        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value)
        {
            // Always fails with false here, unlike Unity, which reads the value from a connected
            // device that supports the usage.
            value = false;
            return false;
        }

        public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value)
        {
            value = 0f;
            return false;
        }

        public bool TryGetFeatureValue(InputFeatureUsage<Vector2> usage, out Vector2 value)
        {
            value = default;
            return false;
        }

        public bool TryGetHapticCapabilities(out HapticCapabilities capabilities)
        {
            capabilities = default;
            return false;
        }

        public bool SendHapticImpulse(uint channel, float amplitude, float duration = 1f)
        {
            return false;
        }

        /// <summary>
        /// Any two devices compare equal here and hash to 0, while Unity's InputDevice compares by
        /// the device it refers to.
        /// </summary>
        public bool Equals(InputDevice other)
        {
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is InputDevice;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        public static bool operator ==(InputDevice a, InputDevice b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(InputDevice a, InputDevice b)
        {
            return !a.Equals(b);
        }
    }

    public static class InputDevices
    {
        public static void GetDevices(List<InputDevice> inputDevices)
        {
            // Only empties the list, so no device is ever found, whereas Unity fills it with the
            // connected devices.
            inputDevices.Clear();
        }

        public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics desiredCharacteristics, List<InputDevice> inputDevices)
        {
            inputDevices.Clear();
        }
    }

    public static class CommonUsages
    {
        public static readonly InputFeatureUsage<bool> primaryButton = new InputFeatureUsage<bool>("PrimaryButton");
        public static readonly InputFeatureUsage<bool> secondaryButton = new InputFeatureUsage<bool>("SecondaryButton");
        public static readonly InputFeatureUsage<bool> gripButton = new InputFeatureUsage<bool>("GripButton");
        public static readonly InputFeatureUsage<bool> triggerButton = new InputFeatureUsage<bool>("TriggerButton");
        public static readonly InputFeatureUsage<bool> menuButton = new InputFeatureUsage<bool>("MenuButton");
        public static readonly InputFeatureUsage<bool> primary2DAxisClick = new InputFeatureUsage<bool>("Primary2DAxisClick");
        public static readonly InputFeatureUsage<bool> userPresence = new InputFeatureUsage<bool>("UserPresence");
        public static readonly InputFeatureUsage<float> trigger = new InputFeatureUsage<float>("Trigger");
        public static readonly InputFeatureUsage<float> grip = new InputFeatureUsage<float>("Grip");
        public static readonly InputFeatureUsage<Vector2> primary2DAxis = new InputFeatureUsage<Vector2>("Primary2DAxis");
    }

    public static class XRSettings
    {
        public static int eyeTextureHeight => 0;
    }
}
