/*
 * Implements BSInput for mouse play by reading the "point" and "click" actions from the "UI" map
 * of the Input System UI module's asset. Only ButtonType.MouseLeft ever reads as pressed, and the
 * hand argument is ignored throughout. GetAxis, GetNear and haptics do nothing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Mibeza.Utility
{
    public class NoVR_Input : BSInput
    {
        InputAction pointAction;
        InputAction leftMouseClickAction;

        private void Start()
        {
            // Get, GetScalar, GetDown and GetUp read these actions, so they work only after Start.
            var ui = InputSystem.GetInputSystemUIInputModule().actionsAsset.FindActionMap("UI");
            pointAction = ui.FindAction("point");
            leftMouseClickAction = ui.FindAction("click");
        }

        public override Vector2 GetAxis(ButtonType button, HandType hand)
        {
            return Vector2.zero;
        }

        public override bool Get(ButtonType button, HandType hand = HandType.Mouse)
        {
            // Any click value above 0 counts as held.
            bool isPressed = leftMouseClickAction.ReadValue<float>() > 0;
            return (button == ButtonType.MouseLeft && isPressed);
        }

        public override bool GetNear(ButtonType button, HandType hand = HandType.Dominant)
        {
            return false;
        }

        public override float GetScalar(ButtonType button, HandType hand = HandType.Dominant)
        {
            if (button == ButtonType.MouseLeft) return leftMouseClickAction.ReadValue<float>();
            else return 0;
        }

        public override bool GetDown(ButtonType button, HandType hand = HandType.Dominant)
        {
            // The enum's zero value is remapped to MouseLeft, so a default ButtonType reads the
            // left click.
            if (button == 0)
            {
                button = ButtonType.MouseLeft;
            }
            // While OverrideInput is set, GetDown reports true on every frame of that window,
            // whatever the mouse does.
            return (button == ButtonType.MouseLeft && (OverrideInput || leftMouseClickAction.WasPressedThisFrame()));
        }

        public override bool GetUp(ButtonType button, HandType hand = HandType.Dominant)
        {
            return (button == ButtonType.MouseLeft && leftMouseClickAction.WasReleasedThisFrame());
        }

        public override void Haptic(float frequency = 0.1f, float intensity = 1, float duration = 0.1f, HandType hand = HandType.Dominant)
        {
            return;
        }
    }
}
