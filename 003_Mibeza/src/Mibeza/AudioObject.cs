/*
 * Plays a named clip from the shared AudioController at this object's transform and stops it when
 * the object is destroyed. Start schedules Play through Invoke after delayPlaySecs, and Play skips
 * playback when VR is off and the object is marked VR-only.
 */
using Mibeza.Audio;
using UnityEngine;

namespace Mibeza
{
    public class AudioObject : MonoBehaviour
    {
        [SerializeField] private string clipName;

        [SerializeField] private bool playOnAwake = true;

        [SerializeField] private float delayPlaySecs;

        [SerializeField] private bool VROnly = true;

        private AudioInstance audioInstance;

        private void Start()
        {
            if (playOnAwake)
            {
                Invoke(nameof(Play), delayPlaySecs);
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.DrawIcon(transform.position, "speaker.png", true);
        }

        private void Play()
        {
            if (AppSettings.Features.VR == false && VROnly)
            {
                return;
            }
            // If AudioController.Instance is null, audioInstance stays null, so OnDestroy has
            // nothing to stop.
            audioInstance = AudioController.Instance?.Play(clipName, transform);
        }

        private void OnDestroy()
        {
            if (audioInstance)
            {
                audioInstance.Stop();
            }
            audioInstance = null;
        }
    }
}
