/*
 * Chooses how world transitions are shown and performs them. UpdatePelnetroTransition reads the
 * photosensitivity setting into the static transitionType. WorldTransition then either runs the
 * camera effect up to cameraAmountEndValue or fades the screen over 0.5 s.
 */
using Mibeza;
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza
{
    public class TransitionManager
    {
        public static TransitionType transitionType;

        public static void UpdatePelnetroTransition()
        {
            // Photosensitive users get a plain fade instead of the pelnetro camera effect.
            if (ConfigManager.GetBool("photosensitivity",false)) {
                transitionType = TransitionType.Fade;
            } else {
                transitionType = TransitionType.Pelnetro;
            }
        }

        public static void WorldTransition(PelnetropingCameraFX cameraFX, float cameraAmountEndValue, bool transitionUp)
        {
            // Uses whatever UpdatePelnetroTransition last set.
            switch (transitionType)
            {
                case TransitionType.Pelnetro:
                    cameraFX.CameraPelnetroTransition(cameraAmountEndValue);
                    break;
                case TransitionType.Fade:
                    // Here transitionUp picks the direction: true fades out and false fades in.
                    // The camera end value is not used in this branch.
                    if (transitionUp) {
                        ScreenFade.Active.FadeOut(0.5f);
                    } else {
                        ScreenFade.Active.FadeIn(0.5f);
                    }
                    break;
            }
        }

    }
}
