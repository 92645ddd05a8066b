/*
 * Turns the dominant VR controller's joypad into discrete "up" and "down" commands and forwards UI
 * button presses. Both are broadcast through the static ControllerCommand delegate, which
 * listeners such as the autocue subscribe to.
 */
using static Mibeza.AppSettings;
using Mibeza.Utility;
using System;
using UnityEngine;

public class AutocueController : MonoBehaviour
{
    // Static listeners
    public static Action<string> ControllerCommand;

    // Controller non-keyboard input
    private bool vrJoypadReleased = true;

    void Update()
    {
        if (Features.VR)
        {
            BSInput bsInput = BSInput.Current;
            if (!bsInput)
                return;
            float vrJoypadVertical = bsInput.GetAxis(ButtonType.Joypad, HandType.Dominant).y;
            // The stick must pass 0.3 either way to fire, and must come back inside ±0.3 before it
            // can fire again. So holding it at y = -0.5 sends one "down" only, and a value of
            // exactly ±0.3 neither fires nor re-arms.
            if (vrJoypadVertical < -0.3f && vrJoypadReleased)
            {
                vrJoypadReleased = false;
                BSInput.Current.Haptic(HapticType.Confirm, HandType.Right);
                ControllerCommand("down");
            }
            else if (vrJoypadVertical > 0.3f && vrJoypadReleased)
            {
                vrJoypadReleased = false;
                BSInput.Current.Haptic(HapticType.Confirm, HandType.Right);
                ControllerCommand("up");
            }
            else if (Mathf.Abs(vrJoypadVertical) < 0.3f)
            {
                vrJoypadReleased = true;
            }
        }
    }

    // External UI onClick binding
    public void ControllerButtonPressed(string command)
    {
        ControllerCommand(command);
    }
}
