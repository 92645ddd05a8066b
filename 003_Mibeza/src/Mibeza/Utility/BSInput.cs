/*
 * Defines the input interface read through the static Current instance. The base versions report
 * nothing pressed, zero values and a present user, and device classes override them. Typed haptics
 * fall back to one fixed pulse through the numeric overload. OverrideDownInput raises a flag for
 * 0.1 s that subclasses can read as a forced press; NoVR_Input does this in GetDown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Mibeza.Utility
{
    public class BSInput : MonoBehaviour
    {
        /// <summary>
        /// Shared instance that callers such as BSButton use directly. It must be assigned before
        /// they run.
        /// </summary>
        public static BSInput Current;

        bool overrideDownInput;
        public bool OverrideInput { get => overrideDownInput; }

        public virtual bool Get(ButtonType button, HandType hand = HandType.Dominant)
        {
            return false;
        }


        public virtual bool GetNear(ButtonType button, HandType hand = HandType.Dominant)
        {
            return false;
        }


        public virtual float GetScalar(ButtonType button, HandType hand = HandType.Dominant)
        {
            return 0;
        }


        /// <summary>
        /// WARNING: You may not always receive a Down because a button can be enabled while being pressed.
        /// </summary>
        public virtual bool GetDown(ButtonType button, HandType hand = HandType.Dominant)
        {
            return false;
        }


        public virtual bool GetUp(ButtonType button, HandType hand = HandType.Dominant)
        {
            return false;
        }


        public virtual void Haptic(float frequency, float amplitude, float duration, HandType hand = HandType.Dominant)
        {
            return;
        }


        public virtual void Haptic(HapticType type, HandType hand = HandType.Dominant)
        {
            // Every HapticType gives the same 0.2 / 0.5 / 0.1 pulse here; the type is not used.
            Haptic(0.2f, 0.5f, 0.1f, hand);
        }


        public virtual Vector2 GetAxis(ButtonType button, HandType hand = HandType.Dominant)
        {
            // Vector3.zero converts implicitly to Vector2.zero.
            return Vector3.zero;
        }


        public virtual bool UserPresence()
        {
            return true;
        }


        public void OverrideDownInput()
        {
            overrideDownInput = true;
            // WaitForSeconds runs on scaled time, so under a hard pause the flag stays set until
            // time resumes. Overlapping calls each start a coroutine, and the earliest one to
            // finish clears the flag.
            StartCoroutine(emf());
        }


        IEnumerator emf()
        {
            yield return new WaitForSeconds(0.1f);
            overrideDownInput = false;
        }


        protected bool VRCheck(ButtonType button)
        {
            if (AppSettings.Features.VR)
            {
                // In VR, mouse buttons fail this check. Outside VR every button passes.
                return !(button == ButtonType.MouseLeft || button == ButtonType.MouseRight || button == ButtonType.MouseMiddle);
            }

            return true;
        }


        public virtual ControllerType GetControllerType()
        {
            List<InputDevice> devices = new List<InputDevice>();
            InputDevices.GetDevices(devices);

            foreach (InputDevice device in devices)
            {
            }

            // None is returned in every case.
            return ControllerType.None;
        }
    }
}
