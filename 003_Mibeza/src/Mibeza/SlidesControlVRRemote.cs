/*
 * Polls the dominant-hand joypad each frame, while registerInput is set and VR is enabled, and
 * turns a sideways push into a one-slide step on SlidesManager with a right-hand haptic pulse. The
 * vrJoypadReleased latch lets one push make only one step, however long the stick is held.
 */
using Mibeza.Utility;
using Mibeza.VR;
using UnityEngine;

namespace Mibeza
{
    public class SlidesControlVRRemote : MonoBehaviour
    {
        [SerializeField] private GameObject controllerPrefab;

        [System.NonSerialized] public bool registerInput;

        private bool vrJoypadReleased;

        private GameObject spawnedControllerObject;
        private VRHandSimple vrHand;


        private void Awake()
        {
            // Input stays off until a caller sets registerInput; the latch starts armed so the
            // first push counts.
            registerInput = false;
            vrJoypadReleased = true;
        }

        private void Update()
        {
            if (registerInput)
                CheckVRInput();
        }

        public void SpawnController()
        {
        }

        public void DestroyController()
        {
        }


        private void CheckVRInput()
        {
            if (AppSettings.Features.VR)
            {
                BSInput input = BSInput.Current;
                // Without a current input source it returns and leaves the latch as it was.
                if (!input)
                    return;

                Vector2 dominantJoypad = input.GetAxis(ButtonType.Joypad, HandType.Dominant);
                // For example, x = -0.5 with the latch armed goes back one slide and disarms the
                // latch. It re-arms only once |x| drops below 0.3; exactly ±0.3 neither steps nor
                // re-arms.
                if (dominantJoypad.x < -0.3f && vrJoypadReleased)
                {
                    vrJoypadReleased = false;
                    Singleton<SlidesManager>.Instance.ChangePageIndex(-1);
                    BSInput.Current.Haptic(HapticType.Confirm, HandType.Right);
                }
                else if (dominantJoypad.x > 0.3f && vrJoypadReleased)
                {
                    vrJoypadReleased = false;
                    Singleton<SlidesManager>.Instance.ChangePageIndex(1);
                    BSInput.Current.Haptic(HapticType.Confirm, HandType.Right);
                }
                else if (Mathf.Abs(dominantJoypad.x) < 0.3f)
                {
                    vrJoypadReleased = true;
                }
            }
        }
    }
}
