/*
 * Accumulates, in closedBodyLanguageTimer, the seconds during which the currently embodied avatar
 * reports closed body language. StartTracking fetches that avatar from the AvatarManager and
 * zeroes the timer. Pause, resume and stop only toggle counting, so the timer keeps its value and
 * can be read after stopping.
 */
using Mibeza.Avatars;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    public class BodyLanguageCalculation : MonoBehaviour, ITracker
    {
        private bool calculateClosedBodyLanguage = false;
        private Mibeza.Avatars.Avatar currentlyEmbodiedAvatar = null;

        /// <summary>
        /// Reset only by StartTracking. It grows by frame time, so 30 frames at 1/60 s add 0.5.
        /// </summary>
        public float closedBodyLanguageTimer = 0.0f;

        private void Update()
        {
            if (calculateClosedBodyLanguage && currentlyEmbodiedAvatar)
            {
                if (currentlyEmbodiedAvatar.IsBodyLanguageClosed())
                {
                    closedBodyLanguageTimer += Time.deltaTime;
                }
            }
        }

        public void PauseTracking()
        {
            calculateClosedBodyLanguage = false;
        }

        public void ResumeTracking()
        {
            calculateClosedBodyLanguage = true;
        }

        public void StartTracking()
        {
            currentlyEmbodiedAvatar = Singleton<AvatarManager>.Instance.GetCurrentlyEmbodiedAvatar();
            closedBodyLanguageTimer = 0.0f;
            calculateClosedBodyLanguage = true;
        }

        public void StopTracking()
        {
            calculateClosedBodyLanguage = false;
        }
    }
}
