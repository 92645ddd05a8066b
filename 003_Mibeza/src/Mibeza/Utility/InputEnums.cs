/*
 * Input identifiers: controller and mouse buttons, controller hardware models, hand choice and
 * haptic pulse kinds.
 */
namespace Mibeza.Utility
{
    public enum ButtonType
    {
        Trigger = 0,
        Grip = 1,
        Joypad = 2,
        Back = 3,
        One = 4,
        Two = 5,
        /// <summary>
        /// MaxButtonTypes shares the value 5 with Two, so the two compare equal, a switch cannot
        /// label both, and ToString of 5 may return either name. The mouse buttons sit above it, at
        /// 6 to 8.
        /// </summary>
        MaxButtonTypes = 5,
        MouseLeft = 6,
        MouseRight = 7,
        MouseMiddle = 8
    }

    public enum ControllerType
    {
        None,
        WVR_FocusThree,
        WVR_FocusPlus,
        OVR_Oculus,
        Pico_Neo2,
        Pico_Neo3,
        Pico_4
    }

    public enum HandType
    {
        Left,
        Right,
        Dominant,
        NonDominant,
        Mouse
    }

    public enum HapticType
    {
        Touch,
        Confirm,
        Alert
    }
}
